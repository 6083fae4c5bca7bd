// Stand-in for IIS Manager's Microsoft.Web.Management.Client: the page, proxy and module bases the snap-in uses.
using System;
using System.Windows.Forms;
using Microsoft.Web.Management.Server;

namespace Microsoft.Web.Management.Client
{
    public sealed class Connection
    {
        public bool IsLocalConnection { get; set; }
        public ManagementConfigurationPath ConfigurationPath { get; set; }
    }

    public abstract class ModuleServiceProxy
    {
        public ModuleService Service { get; set; }

        protected object Invoke(string methodName, params object[] parameters)
        {
            return Service.GetType().GetMethod(methodName).Invoke(Service, parameters);
        }
    }
}
