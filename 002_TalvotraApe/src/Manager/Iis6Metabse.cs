using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Web.Configuration;

namespace Talvotra.Ape.Manager
{
    public class Iis6Metabse : IApeRgistrable, IWildcard, IManager
    {
        /// <summary>
        /// ADSI root of the web service; children whose names are not integers are treated as
        /// non-sites and skipped by isSiteID.
        /// </summary>
        private static string iisRoot = "IIS://Localhost/W3SVC";

        /// <summary>
        /// Section paths passed to Configuration.GetSection; the casts to HttpModulesSection and
        /// HttpHandlersSection below depend on these exact paths.
        /// </summary>
        private const string CONF_SECTION_MODULES = "system.web/httpModules";
        private const string CONF_SECTION_HANDLERS = "system.web/httpHandlers";

        /// <summary>
        /// Builds one SiteInfo per integer-named child, using ServerComment as the display name.
        /// Any entry that throws while its properties are read is dropped silently, so the list can
        /// be shorter than the number of site keys.
        /// </summary>
        public List<SiteInfo> GetSitesNames()
        {
            List<SiteInfo> siteNames = new List<SiteInfo>();
            using (DirectoryEntry rootDE = new DirectoryEntry(iisRoot))
            {
                DirectoryEntries children = rootDE.Children;
                foreach (DirectoryEntry entry in children)
                {
                    try
                    {
                        if (!isSiteID(entry.Name)) continue;

                        SiteInfo site = new SiteInfo();
                        site.SiteName = entry.Properties["ServerComment"].Value.ToString();
                        site.SiteBindings = GetBindings(entry);
                        siteNames.Add(site);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            }

            return siteNames;
        }

        /// <summary>
        /// Turns metabase binding strings into scheme-prefixed strings. Plain bindings are read
        /// unconditionally, and secure ones only when the property exists.
        /// </summary>
        private List<string> GetBindings(DirectoryEntry site)
        {
            List<string> bindings = new List<string>();
            foreach (string binding in site.Properties["ServerBindings"])
            {
                string bind = string.Format("http:{0}", ':' == binding[0] ? "*" + binding : binding);
                bindings.Add(bind);
            }
            if (site.Properties.Contains("SecureBindings"))
            {
                foreach (string binding in site.Properties["SecureBindings"])
                {
                    string bind = string.Format("https:{0}", ':' == binding[0] ? "*" + binding : binding);
                    bindings.Add(bind);
                }
            }

            return bindings;
        }

        /// <summary>
        /// Recursively walks the metabase subtree at the given virtual path, returning parents
        /// before their descendants. A node counts as an application when it has an AppRoot
        /// property, and every child key is descended into whether or not it is an application.
        /// </summary>
        public List<ApplicationInfo> GetApplications(string siteName, string virtualPath)
        {
            List<ApplicationInfo> apps = new List<ApplicationInfo>();
            using (DirectoryEntry root = new DirectoryEntry(GetMetaPath(siteName, virtualPath)))
            {
                // With virtualPath "" this gives "/", a child "App" is visited as "/App", and its
                // child "Sub" as "/App/Sub".
                string rootPath = VirtualDirInfo.Combine("/", virtualPath);
                // Pool and physical path fall back to empty strings when the node lacks them.
                string defPool = root.Properties.Contains("AppPoolId") ? root.Properties["AppPoolId"].Value.ToString() : "";
                string rootPhisicalPath = root.Properties.Contains("Path") ? root.Properties["Path"].Value.ToString() : "";
                if (root.Properties.Contains("AppRoot"))
                {
                    apps.Add(new ApplicationInfo(rootPath, defPool, rootPhisicalPath));
                }
                // Children are recursed by virtual path rather than by the child DirectoryEntry,
                // so each level reopens its node through GetMetaPath and the site lookup.
                foreach (DirectoryEntry child in root.Children)
                {
                    string nextPath = VirtualDirInfo.Combine(rootPath, child.Name);
                    apps.AddRange(GetApplications(siteName, nextPath));
                }
            }
            return apps;
        }

        /// <summary>
        /// Returns null when no application in the site has exactly this virtual path.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string siteName, string applicationName)
        {
            return FindApplicationInfo(this, siteName, applicationName);
        }

        /// <summary>
        /// The lookup behind GetApplicationInfo, over any manager's application list (Iis7Metabase uses it too).
        /// </summary>
        internal static ApplicationInfo FindApplicationInfo(IManager manager, string siteName, string applicationName)
        {
            ApplicationInfo result = null;
            // Enumerating from the empty virtual path covers every application in the site.
            foreach (ApplicationInfo info in manager.GetApplications(siteName, ""))
            {
                // Ordinal, case-sensitive equality: "/app" does not match "/App", and the first
                // match in walk order wins.
                if (info.VirtualPath == applicationName)
                {
                    result = info;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Lists only direct children of the application node that carry both AppRoot and KeyType,
        /// with KeyType equal to IIsWebVirtualDir ignoring case; deeper levels are not visited.
        /// </summary>
        public List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName)
        {
            var virtualDirs = new List<VirtualDirInfo>();
            using (DirectoryEntry root = new DirectoryEntry(GetMetaPath(siteName, applicationName)))
            {
                foreach (DirectoryEntry child in root.Children)
                {
                    if (!(child.Properties.Contains("AppRoot") && child.Properties.Contains("KeyType"))) continue;

                    string virtualDirKeyType = child.Properties["KeyType"].Value.ToString();
                    const string virtualDirKeyTypeValue = "IIsWebVirtualDir";
                    if (!string.Equals(virtualDirKeyType, virtualDirKeyTypeValue, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // The child name is appended with no separator, so applicationName needs a
                    // trailing slash for a well-formed result, e.g. "/App/" + "Docs" gives
                    // "/App/Docs".
                    string path = applicationName + child.Name;
                    string physicalPath = child.Properties.Contains("Path") ? child.Properties["Path"].Value.ToString() : "";
                    virtualDirs.Add(new VirtualDirInfo(path, physicalPath));
                }
            }

            return virtualDirs;
        }

        /// <summary>
        /// Unlike GetApplications, which defaults a missing Path to an empty string, this reads
        /// Path unconditionally.
        /// </summary>
        public string GetPhysicalPath(string siteName, string applicationPath)
        {
            using (DirectoryEntry entry = new DirectoryEntry(GetMetaPath(siteName, applicationPath)))
            {
                return entry.Properties["Path"].Value.ToString();
            }
        }
        
        /// <summary>
        /// Records the first module and the first handler whose type contains the Ape fragment
        /// (ordinal, case-sensitive), with versions parsed from the full type strings, then checks
        /// the wildcard mapping. An exception from any step ends up in Error; flags already set
        /// before the failure stay set.
        /// </summary>
        public ApeRegistrationStatus GetApeStatus(string siteName, string appName)
        {
            var status = new ApeRegistrationStatus();
            try
            {
                var configuration = GetWebConfiguration(siteName, appName);

                var httpSection = (HttpModulesSection)configuration.GetSection(CONF_SECTION_MODULES);
                for (int i = 0; i < httpSection.Modules.Count; i++)
                {
                    string type = httpSection.Modules[i].Type;
                    if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE, StringComparison.Ordinal) >= 0)
                    {
                        status.ModuleRegistered = true;
                        status.ModuleVersion = ApeRegistrationStatus.GetVersionFromTypeString(type);
                        break;
                    }
                }

                var handlersSection = (HttpHandlersSection)configuration.GetSection(CONF_SECTION_HANDLERS);
                for (int i = 0; i < handlersSection.Handlers.Count; i++)
                {
                    string type = handlersSection.Handlers[i].Type;
                    if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE, StringComparison.Ordinal) >= 0)
                    {
                        status.HandlerRegistered = true;
                        status.HandlerVersion = ApeRegistrationStatus.GetVersionFromTypeString(type);
                        break;
                    }
                }

                // Runs only after both config sections were read successfully; a metabase failure
                // here also lands in Error.
                status.IsWildCardAspNetMapped = IsWildcardMapped(siteName, appName);

            }
            catch (Exception ex)
            {
                status.Error = ex.Message;
            }

            return status;
        }


        public void RegisterApeSchema()
        {
            // no need and not supported as of now
        }

        public void SetInstallDir(string installDir)
        {
            // not needed
        }

        /// <summary>
        /// Adds a module or handler only if no existing entry's type contains the Ape fragment. An
        /// older-version entry is therefore left as it is; Upgrade is what changes versions.
        /// </summary>
        public void Register(string siteName, string path, string version)
        {
            var configuration = GetWebConfiguration(siteName, path);

            // Register modules
            var httpSection = (HttpModulesSection)configuration.GetSection(CONF_SECTION_MODULES);
            var talvotraAdded = false;
            for (int i = 0; i < httpSection.Modules.Count; i++)
            {
                string type = httpSection.Modules[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE, StringComparison.Ordinal) >= 0)
                {
                    talvotraAdded = true;
                    break;
                }
            }
            if (!talvotraAdded)
            {
                httpSection.Modules.Add(new HttpModuleAction(ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME, ApeRegistratorConst.GetTalvotraApeFullModuleType(version)));
            }

            // Register handlers
            var handlersSection = (HttpHandlersSection)configuration.GetSection(CONF_SECTION_HANDLERS);
            var talvotraHandlerAdded = false;
            for (int i = 0; i < handlersSection.Handlers.Count; i++)
            {
                string type = handlersSection.Handlers[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE, StringComparison.Ordinal) >= 0)
                {
                    talvotraHandlerAdded = true;
                    break;
                }
            }
            if (!talvotraHandlerAdded)
            {
                // The final false is HttpHandlerAction's validate flag, so the handler type is not
                // checked when the entry is created.
                handlersSection.Handlers.Add(new HttpHandlerAction(ApeRegistratorConst.TALVOTRA_APE_HANDLER_EXT, ApeRegistratorConst.GetTalvotraApeFullHandlerType(version), ApeRegistratorConst.TALVOTRA_APE_HANDLER_VERB, false));
            }

            // Both sections are persisted by this single Save; an exception before it leaves the
            // file unchanged.
            configuration.Save();
        }

        /// <summary>
        /// Removes every matching module and handler, not just the first.
        /// </summary>
        public void UnRegister(string siteName, string path)
        {
            var configuration = GetWebConfiguration(siteName, path);

            // Unregister modules
            var httpSection = (HttpModulesSection)configuration.GetSection(CONF_SECTION_MODULES);
            // The index advances only when nothing was removed, because RemoveAt shifts later
            // entries down; with [A, Ape, Ape, B] it removes index 1 twice, then steps past B.
            int i = 0;
            while(i <httpSection.Modules.Count)
            {
                string type = httpSection.Modules[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE, StringComparison.Ordinal) >= 0)
                {
                    httpSection.Modules.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Unregister handlers
            var handlersSection = (HttpHandlersSection)configuration.GetSection(CONF_SECTION_HANDLERS);
            i = 0;
            while (i <handlersSection.Handlers.Count)
            {
                string type = handlersSection.Handlers[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE, StringComparison.Ordinal) >= 0)
                {
                    handlersSection.Handlers.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            configuration.Save();
        }

        /// <summary>
        /// Rewrites the type of every matching module and handler to the requested version.
        /// Sections without a match are left untouched, so this does not add Ape where it is
        /// absent.
        /// </summary>
        public void Upgrade(string siteName, string path, string version)
        {
            var configuration = GetWebConfiguration(siteName, path);

            // Update modules
            var httpSection = (HttpModulesSection)configuration.GetSection(CONF_SECTION_MODULES);
            for (int i = 0; i < httpSection.Modules.Count; i++)
            {
                string type = httpSection.Modules[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE, StringComparison.Ordinal) >= 0)
                {
                    httpSection.Modules[i].Type = ApeRegistratorConst.GetTalvotraApeFullModuleType(version);
                }
            }

            // Update handlers
            var handlersSection = (HttpHandlersSection)configuration.GetSection(CONF_SECTION_HANDLERS);
            for (int i = 0; i < handlersSection.Handlers.Count; i++)
            {
                string type = handlersSection.Handlers[i].Type;
                if (type.IndexOf(ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE, StringComparison.Ordinal) >= 0)
                {
                    handlersSection.Handlers[i].Type = ApeRegistratorConst.GetTalvotraApeFullHandlerType(version);
                }
            }

            // Save runs even when no entry matched.
            configuration.Save();
        }

        /// <summary>
        /// int.TryParse also accepts a leading sign and surrounding whitespace.
        /// </summary>
        private bool isSiteID(string keyName)
        {
            int dummy;
            return int.TryParse(keyName, out dummy);
        }
         
        /// <summary>
        /// Compares ServerComment with the invariant culture, ignoring case, and returns the first
        /// match enumerated or null; when two sites share a display name, only the first is
        /// reachable by name.
        /// </summary>
        private DirectoryEntry GetSiteByName(string siteName)
        {
            using (DirectoryEntry iisConfig = new DirectoryEntry(iisRoot))
            {
                DirectoryEntries children = iisConfig.Children;
                foreach (DirectoryEntry site in children)
                {
                    if (!isSiteID(site.Name)) continue;

                    string currName = site.Properties["ServerComment"].Value.ToString();
                    // IIS6 site name is stored in ServerComment
                    if (string.Compare(siteName, currName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return site;
                    }

                }
            }

            return null;
        }
        
        /// <summary>
        /// TrimEnd removes every trailing slash, so ".../root/App//" becomes ".../root/App";
        /// strings without one are returned as they are.
        /// </summary>
        private static string CutLastSlash(string appMetaPath)
        {
            if(!appMetaPath.EndsWith("/"))
            {
                return appMetaPath;
            }
            return appMetaPath.TrimEnd('/');
        }
        /// <summary>
        /// Opens the web.config at the given virtual path of the named site. When either argument
        /// is null or empty, it opens the root-level web configuration instead, so edits land
        /// there.
        /// </summary>
        private static Configuration GetWebConfiguration(string siteName, string path)
        {
            Configuration configuration;
            if (!string.IsNullOrEmpty(siteName) && !string.IsNullOrEmpty(path))
            {
                configuration = WebConfigurationManager.OpenWebConfiguration(path, siteName);
            }
            else
            {
                configuration = WebConfigurationManager.OpenWebConfiguration(null);
            }
            return configuration;
        }

        /// <summary>
        /// True only if some script map starts with "*" and contains \aspnet_isapi.dll
        /// (case-sensitive here), e.g. "*,C:\fw\aspnet_isapi.dll,0,All".
        /// </summary>
        public bool IsWildcardMapped(string siteName, string path)
        {
            bool result = false;
            string metapath = GetMetaPath(siteName, path);
            // Null comes from GetMetaPath when no site matches the name.
            if (string.IsNullOrEmpty(metapath))
            {
                // not running IIS, we return "true" to avoid influencing other IIS idependent logic
                return true;
            }
            using (DirectoryEntry app = new DirectoryEntry(metapath))
            {
                // IndexOf > 1 lets the DLL name start anywhere after the two-character "*,"
                // prefix; empty entries are skipped so mapping[0] is safe.
                foreach (string mapping in app.Properties["ScriptMaps"])
                {
                    if(string.IsNullOrEmpty(mapping))
                        continue;

                    // several variants, we look for "*"
                    if ('*' == mapping[0] && mapping.IndexOf("\\aspnet_isapi.dll", StringComparison.Ordinal) > 1)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a wildcard map only when no "*" entry already points to aspnet_isapi.dll. The DLL
        /// path is copied from the node's .aspx mapping by GetAspNetPath, and the metabase is
        /// written only when something was added.
        /// </summary>
        public void EnableWildcardMappig(string siteName, string path)
        {
            string metapath = GetMetaPath(siteName, path);
            bool hasMap = false;
            using (DirectoryEntry app = new DirectoryEntry(metapath))
            {
                if (app.Properties.Contains("ScriptMaps"))
                {
                    foreach (string mapping in app.Properties["ScriptMaps"])
                    {
                        if(string.IsNullOrEmpty(mapping))
                            continue;
                        // several variants, we look for "*"
                        if ('*' == mapping[0] && mapping.IndexOf(@"\aspnet_isapi.dll", StringComparison.OrdinalIgnoreCase) > 1)
                        {
                            hasMap = true;
                            break;
                        }
                    }
                }

                if (!hasMap)
                {
                    var path2 = GetAspNetPath(app, path);
                    app.Properties["ScriptMaps"].Add("*," + path2 + ",0,All");
                    app.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Finds the first matching wildcard entry, then deletes it after the scan, so only one
        /// entry is removed per call.
        /// </summary>
        public void RemoveWildcardMappig(string siteName, string path)
        {
            string metapath = GetMetaPath(siteName, path);
            int index = -1;
            using (DirectoryEntry app = new DirectoryEntry(metapath))
            {
                if (app.Properties.Contains("ScriptMaps"))
                {
                    for (int i = 0; i < app.Properties["ScriptMaps"].Count; i++)
                    {
                        string mapping = app.Properties["ScriptMaps"][i].ToString();
                        if(string.IsNullOrEmpty(mapping))
                            continue;
                        // several variants, we look for "*"
                        if ('*' == mapping[0] && mapping.IndexOf(@"\aspnet_isapi.dll", StringComparison.OrdinalIgnoreCase) > 1)
                        {
                            index = i;
                            break;
                        }
                    }
                }

                // CommitChanges runs only when an entry was actually removed.
                if (index >= 0)
                {
                    app.Properties["ScriptMaps"].RemoveAt(index);
                    app.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Takes the DLL path from ScriptMaps entries beginning with .aspx. If several exist, the
        /// last one wins, and a COMException leaves the result null.
        /// </summary>
        internal string GetAspNetPath(DirectoryEntry entry, string path)
        {
            string aspNetPath = null;
            // try to get ASP.NET mapping path from .aspx mapping because we can't be sure there is "*" mapping for any version of IIS
            try
            {
                var nptab = (object[])entry.InvokeGet("ScriptMaps");
                foreach (string map in nptab)
                {
                    if (map.StartsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        // Keeps only the captured DLL path:
                        // ".aspx,C:\fw\aspnet_isapi.dll,1,GET,POST" becomes
                        // "C:\fw\aspnet_isapi.dll".
                        aspNetPath = System.Text.RegularExpressions.Regex.Replace(map, ".aspx,(.*aspnet_isapi.dll).*", "$1", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // IIS is not installed
            }
            return aspNetPath;
        }


        private string GetMetaPath(string siteName, string path)
        {
            string metaPath = "";
            DirectoryEntry site = GetSiteByName(siteName);
            if (site != null)
            {
                // retrieve starting directory from root by going forwards from site's root node
                // /root/MyApp
                metaPath = site.Path + "/root" + path;
            }
            else
            {
                return null;
            }

            // Trailing slashes are trimmed so that "/" and "" both map to the site's root node.
            metaPath = CutLastSlash(metaPath);
            return metaPath;
        }
    }
}
