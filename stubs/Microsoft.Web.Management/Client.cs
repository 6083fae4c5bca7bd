// Stand-in for IIS Manager's Microsoft.Web.Management.Client: the module, page and proxy bases the snap-in uses.
// The host (IIS Manager, or a program doing its part) gives the module a service provider that answers
// Connection and IControlPanel, and calls IModule/IModulePage.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Web.Management.Server;

namespace Microsoft.Web.Management.Client
{
    public sealed class Connection
    {
        public bool IsLocalConnection { get; set; }
        public ManagementConfigurationPath ConfigurationPath { get; set; }
    }

    public sealed class ModuleInfo
    {
        public ModuleInfo(string name, Type serviceType)
        {
            Name = name;
            ServiceType = serviceType;
        }
        public string Name { get; private set; }
        public Type ServiceType { get; private set; }
    }

    public interface IModule
    {
        void Initialize(IServiceProvider serviceProvider, ModuleInfo moduleInfo);
    }

    public abstract class Module : IModule
    {
        private IServiceProvider serviceProvider;
        public ModuleInfo ModuleInfo { get; private set; }

        void IModule.Initialize(IServiceProvider serviceProvider, ModuleInfo moduleInfo)
        {
            Initialize(serviceProvider, moduleInfo);
        }

        protected virtual void Initialize(IServiceProvider serviceProvider, ModuleInfo moduleInfo)
        {
            this.serviceProvider = serviceProvider;
            ModuleInfo = moduleInfo;
        }

        public object GetService(Type serviceType)
        {
            return serviceProvider.GetService(serviceType);
        }
    }

    public sealed class ModulePageInfo
    {
        public ModulePageInfo(Module associatedModule, Type pageType, string title, string description, Image smallImage, Image largeImage)
        {
            AssociatedModule = associatedModule;
            PageType = pageType;
            Title = title;
            Description = description;
            SmallImage = smallImage;
            LargeImage = largeImage;
        }
        public Module AssociatedModule { get; private set; }
        public Type PageType { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public Image SmallImage { get; private set; }
        public Image LargeImage { get; private set; }
    }

    public interface IControlPanel
    {
        void RegisterPage(ModulePageInfo pageInfo);
    }

    /// <summary>
    /// Calls the service method of that name, as IIS Manager does on the server for the connection's
    /// configuration path; only methods marked ModuleServiceMethod answer.
    /// </summary>
    public abstract class ModuleServiceProxy
    {
        internal ModuleService Service;

        protected object Invoke(string methodName, params object[] parameters)
        {
            // This stub calls the service method in the same process through reflection, on a
            // service instance that CreateProxy makes for each proxy. The real proxy sends the
            // call through the connection to the management service.
            MethodInfo method = Service.GetType().GetMethod(methodName);
            if (method == null || !method.IsDefined(typeof(ModuleServiceMethodAttribute), true))
                throw new MissingMethodException(Service.GetType().FullName, methodName);
            return method.Invoke(Service, parameters);
        }
    }
}

namespace Microsoft.Web.Management.Client.Win32
{
    public interface IModulePage
    {
        void Initialize(Module module, ModulePageInfo pageInfo);
        void OnActivated(bool initialActivation);
        void OnDeactivating(CancelEventArgs e);
    }

    public abstract class ModulePage : ContainerControl, IModulePage
    {
        public Module Module { get; private set; }

        public Connection Connection
        {
            get { return (Connection)Module.GetService(typeof(Connection)); }
        }

        void IModulePage.Initialize(Module module, ModulePageInfo pageInfo)
        {
            Module = module;
        }

        void IModulePage.OnActivated(bool initialActivation)
        {
            OnActivated(initialActivation);
        }

        void IModulePage.OnDeactivating(CancelEventArgs e)
        {
            OnDeactivating(e);
        }

        protected virtual void OnActivated(bool initialActivation)
        {
        }

        protected virtual void OnDeactivating(CancelEventArgs e)
        {
        }

        protected ModuleServiceProxy CreateProxy(Type proxyType)
        {
            ModuleServiceProxy proxy = (ModuleServiceProxy)Activator.CreateInstance(proxyType, true);
            proxy.Service = (ModuleService)Activator.CreateInstance(Module.ModuleInfo.ServiceType, true);
            proxy.Service.ManagementUnit = new ManagementUnit { ConfigurationPath = Connection.ConfigurationPath };
            return proxy;
        }
    }
}
