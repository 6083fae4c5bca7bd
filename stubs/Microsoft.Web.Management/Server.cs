// Stand-in for IIS Manager's Microsoft.Web.Management.Server: plain classes so the editor's services run outside IIS Manager.
using System;
using Microsoft.Web.Administration;

namespace Microsoft.Web.Management.Server
{
    public enum ConfigurationPathType { Server, Site, Application, Folder, File }

    public enum ManagementScope { Server, Site, Application }

    public interface IManagementContext { }

    public sealed class ModuleDefinition
    {
        public ModuleDefinition(string name, string clientModuleTypeName)
        {
            Name = name;
            ClientModuleTypeName = clientModuleTypeName;
        }
        public string Name { get; private set; }
        public string ClientModuleTypeName { get; private set; }
    }

    /// <summary>IIS Manager creates the provider from its administration.config entry and sets Name from it.</summary>
    public abstract class ModuleProvider
    {
        public string Name { get; set; }
        public abstract Type ServiceType { get; }
        public abstract ModuleDefinition GetModuleDefinition(IManagementContext context);
        public abstract bool SupportsScope(ManagementScope scope);
    }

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
