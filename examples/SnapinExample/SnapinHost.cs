using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using AppHostAdminLibrary;
using Microsoft.Web.Management.Client;
using Microsoft.Web.Management.Client.Win32;
using Microsoft.Web.Management.Server;
using Talvotra.Ape.Manager;

namespace SnapinExample
{
    /// <summary>
    /// IIS Manager's part: the provider registered in administration.config, its module on a local
    /// connection to one configuration path, and the page the module registers.
    /// </summary>
    public class SnapinHost : IServiceProvider, IControlPanel
    {
        /// <summary>The name SnapinRegistrator gives the snap-in in administration.config.</summary>
        public const string ModuleName = "Talvotra Ape Snapin";

        readonly Connection connection;
        readonly List<ModulePageInfo> pages = new List<ModulePageInfo>();

        SnapinHost(Connection connection)
        {
            this.connection = connection;
        }

        public static ModuleProvider LoadProvider()
        {
            AppHostWritableAdminManager manager = new Iis7Metabase().GetAppHostWritableAdminManager("MACHINE/WEBROOT");
            manager.SetMetadata("pathMapper", "AdministrationConfig");
            IAppHostElementCollection providers = manager.GetAdminSection("moduleProviders", "MACHINE/WEBROOT").Collection;
            for (int i = 0; i < providers.Count; i++)
            {
                if (ModuleName.Equals(providers[i].Properties["name"].Value))
                {
                    ModuleProvider provider = (ModuleProvider)Activator.CreateInstance(ResolveType((string)providers[i].Properties["type"].Value));
                    provider.Name = ModuleName;
                    return provider;
                }
            }
            throw new InvalidOperationException(ModuleName + " is not registered in administration.config");
        }

        /// <summary>
        /// IIS Manager finds the strong-named assembly in the GAC; here it lies unsigned beside the
        /// program, so it is bound by its simple name.
        /// </summary>
        static Type ResolveType(string name)
        {
            return Type.GetType(name, assemblyName => Assembly.Load(assemblyName.Name), null, true);
        }

        /// <summary>The module's page for the path, or null when the provider does not support the scope.</summary>
        public static ModulePage CreatePage(ModuleProvider provider, ManagementScope scope, ManagementConfigurationPath path)
        {
            if (!provider.SupportsScope(scope))
                return null;
            SnapinHost host = new SnapinHost(new Connection { IsLocalConnection = true, ConfigurationPath = path });
            IModule module = (IModule)Activator.CreateInstance(ResolveType(provider.GetModuleDefinition(null).ClientModuleTypeName), true);
            module.Initialize(host, new ModuleInfo(provider.Name, provider.ServiceType));
            ModulePageInfo info = host.pages[0];
            ModulePage page = (ModulePage)Activator.CreateInstance(info.PageType, true);
            ((IModulePage)page).Initialize(info.AssociatedModule, info);
            page.Text = info.Title;
            return page;
        }

        public static void Activate(ModulePage page, bool initialActivation)
        {
            ((IModulePage)page).OnActivated(initialActivation);
        }

        /// <summary>False when the page refuses to be left.</summary>
        public static bool Leave(ModulePage page)
        {
            CancelEventArgs e = new CancelEventArgs();
            ((IModulePage)page).OnDeactivating(e);
            return !e.Cancel;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(Connection))
                return connection;
            if (serviceType == typeof(IControlPanel))
                return this;
            return null;
        }

        public void RegisterPage(ModulePageInfo pageInfo)
        {
            pages.Add(pageInfo);
        }
    }
}
