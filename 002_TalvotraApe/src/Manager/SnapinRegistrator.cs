/*
 * Registers and removes an IIS Manager extension by editing the moduleProviders and modules
 * sections at MACHINE/WEBROOT, through a writable admin manager obtained from Iis7Metabase.
 * Register first deletes any existing provider and module of the same name, so running it again
 * replaces the type string with the given version. Edits take effect only at CommitChanges. Both
 * public methods return 0 on success and 1 when any step throws.
 */
using System;
using AppHostAdminLibrary;

namespace Talvotra.Ape.Manager
{
    public class SnapinRegistrator
    {
        private const string MODULE_NAME = "Talvotra Ape Snapin";
        /// <summary>
        /// Assembly-qualified provider type; Register fills in the version slot.
        /// </summary>
        private const string MODULE_TYPE_TEMPLATE = "Talvotra.Ape.Editor.Snapin.SnapinProvider, Talvotra.Ape.Editor, Version={0}, Culture=neutral, PublicKeyToken=95bfbfd1a38437eb";

        /// <summary>
        /// Created once per instance and shared by every add and delete helper, so all edits from
        /// one call are committed together.
        /// </summary>
        private readonly AppHostWritableAdminManager _manager;

        public SnapinRegistrator()
        {
            _manager = new Iis7Metabase().GetAppHostWritableAdminManager("MACHINE/WEBROOT");
            // Changes path mapping so that MACHINE/WEBROOT resolves to the administration
            // configuration, where both edited sections are read and written.
            _manager.SetMetadata("pathMapper", "AdministrationConfig");
        }

        /// <summary>
        /// Exception details are written to the console and 1 is returned; no commit happens in
        /// that case, so partial edits are not saved.
        /// </summary>
        public int Register(string version)
        {
            Console.WriteLine("Register begin");
            try
            {
                string moduleTypeString = string.Format(MODULE_TYPE_TEMPLATE, version);
                Console.WriteLine("DeleteModuleProvider");
                // Deleting before adding means an existing registration of any version is replaced
                // instead of being kept by the add-if-absent checks.
                DeleteModuleProvider(MODULE_NAME);
                DeleteModule(MODULE_NAME);
                Console.WriteLine("AddModuleProvider");
                AddModuleProvider(MODULE_NAME, moduleTypeString);
                AddModule(MODULE_NAME);
                Console.WriteLine("CommitChanges");
                _manager.CommitChanges();
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("{0} registration failed: {1}", MODULE_NAME, ex));
                return 1;
            }
            Console.WriteLine("OK");
            return 0;
        }
        
        /// <summary>
        /// Failures are swallowed without output, and "OK" is printed only on success.
        /// </summary>
        public int UnRegister()
        {
            try
            {
                DeleteModuleProvider(MODULE_NAME);
                DeleteModule(MODULE_NAME);
                _manager.CommitChanges();
            }
            catch (Exception)
            {
                return 1;
            }
            Console.WriteLine("OK");

            return 0;
        }

        /// <summary>
        /// Adds a provider only when none with this name exists; position -1 appends it to the end
        /// of the collection.
        /// </summary>
        private void AddModuleProvider(string name, string type)
        {
            IAppHostElement moduleProvidersSection = _manager.GetAdminSection("moduleProviders", "MACHINE/WEBROOT");
            IAppHostElementCollection moduleProviders = moduleProvidersSection.Collection;

            int moduleProvidersIndex = FindElement(moduleProviders, "add", "name", name);
            if (moduleProvidersIndex < 0)
            {
                IAppHostElement addElement = moduleProviders.CreateNewElement("add");
                addElement.Properties["name"].Value = name;
                addElement.Properties["type"].Value = type;
                moduleProviders.AddElement(addElement, -1);
            }

        }

        /// <summary>
        /// Modules entries carry only the name, which links them to the provider added under the
        /// same name.
        /// </summary>
        private void AddModule(string name)
        {
            IAppHostElement modulesSection = _manager.GetAdminSection("modules", "MACHINE/WEBROOT");
            IAppHostElementCollection moduleCollection = modulesSection.Collection;
            var index = FindElement(moduleCollection, "add", "name", name);
            if (index < 0)
            {
                IAppHostElement addElement = moduleCollection.CreateNewElement("add");
                addElement.Properties["name"].Value = name;
                moduleCollection.AddElement(addElement, -1);
            }
        }


        /// <summary>
        /// Deletes only the first element with this name.
        /// </summary>
        private void DeleteModuleProvider(string name)
        {
            IAppHostElement moduleProvidersSection = _manager.GetAdminSection("moduleProviders", "MACHINE/WEBROOT");
            IAppHostElementCollection moduleProviders = moduleProvidersSection.Collection;
            int moduleProvidersIndex = FindElement(moduleProviders, "add", "name", name);
            if (moduleProvidersIndex >= 0)
            {
                moduleProviders.DeleteElement(moduleProvidersIndex);
            }
        }

        private void DeleteModule(string name)
        {
            IAppHostElement modulesSection = _manager.GetAdminSection("modules", "MACHINE/WEBROOT");
            IAppHostElementCollection modules = modulesSection.Collection;
            int modulesIndex = FindElement(modules, "add", "name", name);
            if (modulesIndex >= 0)
            {
                modules.DeleteElement(modulesIndex);
            }
        }

        /// <summary>
        /// Returns the index of the first element with the given tag whose property value, read as
        /// a string, equals propertyValue, or -1 if there is none.
        /// </summary>
        private int FindElement(IAppHostElementCollection collection, string elementTagName, string propertyName, string propertyValue)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                IAppHostElement element = collection[i];
                if (element.Name == elementTagName)
                {
                    IAppHostProperty subElement = element.GetPropertyByName(propertyName);
                    var pv = subElement.Value;
                    string subValue = string.Empty;
                    // A null property value is compared as an empty string.
                    if (pv != null)
                    {
                        subValue = pv.ToString();
                    }
                    // Ordinal, case-sensitive comparison.
                    if (subValue == propertyValue)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
