/*
 * Edits the ASP.NET system.web/httpModules and system.web/httpHandlers configuration sections by
 * adding, removing, retyping or finding entries. Each method opens a Configuration object, casts
 * the section, changes its collection and calls Save. The target is an empty file map in
 * RegisterHttpModule, the default path in RegisterHttpHandler, or the given site and path
 * elsewhere. Every method catches all exceptions and returns false, so a caller learns only
 * success or failure. Test separately lists IIS sites through ServerManager, and its sites list is
 * the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Configuration;
using System.Runtime.InteropServices;
using Microsoft.Web.Administration;
using Configuration = System.Configuration.Configuration;
using WebConfigurationManager = System.Web.Configuration.WebConfigurationManager;

namespace Talvotra.Ape.InstallHelper
{
[ComVisible(true)]
    public class AspNet20Registrator
    {
        /// <summary>
        /// Filled by Test and never cleared, so each further call to Test appends the same site
        /// names again.
        /// </summary>
        List<string> sites = new List<string>();
        /// <summary>
        /// Returns true once every site name has been added and printed. If creating ServerManager
        /// or enumerating sites throws, it prints the exception text and returns false.
        /// </summary>
        public bool Test()
        {
            Console.WriteLine ("Test has been started");
            try
            {
                ServerManager sm = new ServerManager();
                foreach (Site site in sm.Sites)
                {
                    sites.Add (site.Name);
                    Console.WriteLine(site.Name);
                }
                Console.WriteLine("Test has been finished");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        public bool RegisterHttpModule(string name,string typeName)
        {
            try
            {
                WebConfigurationFileMap wcf = new WebConfigurationFileMap();
                Configuration config = WebConfigurationManager.OpenMappedWebConfiguration(wcf, "");
                HttpModulesSection s = (HttpModulesSection)config.GetSection("system.web/httpModules");
                HttpModuleAction h = new HttpModuleAction(name, typeName);
                // A missing section skips both the add and the save, yet the method still reports
                // true.
                if (s != null)
                {
                    s.Modules.Add(h);
                    config.Save();
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Removes at most one module, the first whose Name equals name. The configuration is saved
        /// even when nothing matched, and the result is true unless opening, removing or saving
        /// throws.
        /// </summary>
        public bool UnRegisterApeModule(string siteName, string path, string name)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(path, siteName);
                HttpModulesSection s = (HttpModulesSection)config.GetSection("system.web/httpModules");

                if (s != null)
                {
                    for (int i = 0; i < s.Modules.Count; ++i)
                    {
                        if (s.Modules[i].Name == name)
                        {
                            // Removal is by key rather than index, and the loop stops at once
                            // because the indices shift after a removal.
                            s.Modules.Remove(name);
                            break;
                        }
                    }
                    config.Save();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// There is no break, so every module with a matching Name gets the new Type. The
        /// configuration is saved whether or not one matched, and the return value tells whether
        /// any did.
        /// </summary>
        public bool UpgradeApeModule(string siteName, string path, string Name, string Type)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(path, siteName);
                HttpModulesSection s = (HttpModulesSection)config.GetSection("system.web/httpModules");
                bool finded = false;
                if (s != null)
                {
                    for (int i = 0; i < s.Modules.Count; ++i)
                    {
                        if (s.Modules[i].Name == Name)
                        {
                            s.Modules[i].Type = Type;
                            finded = true;
                        }
                    }
                    config.Save();
                }
                return finded;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true at the first module whose Name equals Name. A missing section, no match or
        /// an exception all give false.
        /// </summary>
        public bool IsRegisteredApe(string siteName, string path, string Name, string Type)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(path, siteName);
                HttpModulesSection s = (HttpModulesSection)config.GetSection("system.web/httpModules");
                if (s != null)
                {
                    for (int i = 0; i < s.Modules.Count; ++i)
                    {
                        if (s.Modules[i].Name == Name )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool RegisterHttpHandler(string hanlerPath,string typeName,string verb)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration("");
                HttpHandlersSection s = (HttpHandlersSection)config.GetSection("system.web/httpHandlers");
                if (s != null)
                {
                    HttpHandlerAction h = new HttpHandlerAction(hanlerPath, typeName, verb);
                    h.Validate = false;
                    // Snapshots the existing handlers, clears the collection, adds the new handler
                    // and then re-adds the snapshot. This puts the new entry first, so it is
                    // matched ahead of older entries with an overlapping path and verb. For
                    // example, [A, B] becomes [h, A, B].
                    System.Configuration.ConfigurationElement[] container = new System.Configuration.ConfigurationElement[s.Handlers.Count];
                    s.Handlers.CopyTo(container, 0);
                    s.Handlers.Clear();
                    s.Handlers.Add(h);
                    foreach (System.Configuration.ConfigurationElement item in container)
                        s.Handlers.Add((HttpHandlerAction)item);
                    config.Save();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A handler with a matching Path only triggers the removal. Removal itself uses the given
        /// verb and hanlerPath pair, so if the found entry has a different verb, that entry may
        /// remain.
        /// </summary>
        public bool UnRegisterApeHandler(string siteName, string path, string hanlerPath, string verb)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(path, siteName);
                HttpHandlersSection s = (HttpHandlersSection)config.GetSection("system.web/httpHandlers");
                if (s != null)
                {
                    for (int i = 0; i < s.Handlers.Count; ++i)
                    {
                        if (s.Handlers[i].Path == hanlerPath)
                        {
                            // Break after one removal because the collection has changed under the
                            // loop index.
                            s.Handlers.Remove(verb, hanlerPath);
                            break;
                        }
                    }
                    config.Save();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as UpgradeApeModule, but keyed on handler Path: all handlers with that Path
        /// get Type, the configuration is saved, and the result tells whether any matched.
        /// </summary>
        public bool UpgradeApeHandler(string siteName, string path, string hanlerPath, string Type)
        {
            try
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(path, siteName);
                HttpHandlersSection s = (HttpHandlersSection)config.GetSection("system.web/httpHandlers");
                bool finded = false;
                if (s != null)
                {
                    for (int i = 0; i < s.Handlers.Count; ++i)
                    {
                        if (s.Handlers[i].Path == hanlerPath)
                        {
                            s.Handlers[i].Type = Type;
                            finded = true;
                        }
                    }
                    config.Save();
                }
                return finded;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
