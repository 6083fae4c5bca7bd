// Stand-in for IIS Manager's Microsoft.Web.Management.Server: plain classes so the editor's services run outside IIS Manager.
using System;
using Microsoft.Web.Administration;

namespace Microsoft.Web.Management.Server
{
    public enum ConfigurationPathType { Server, Site, Application, Folder, File }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ModuleServiceMethodAttribute : Attribute { }

    public sealed class ManagementConfigurationPath
    {
        public ConfigurationPathType PathType { get; set; }
        public string SiteName { get; set; }
        public string ApplicationPath { get; set; }
        public string FolderPath { get; set; }
    }

    public sealed class ManagementUnit
    {
        private ServerManager serverManager;
        public ManagementConfigurationPath ConfigurationPath { get; set; }
        public ServerManager ServerManager
        {
            get { return serverManager ?? (serverManager = new ServerManager()); }
        }
    }

    public abstract class ModuleService
    {
        public ManagementUnit ManagementUnit { get; set; }
    }
}
