/*
 * Reads and edits IIS configuration through the AppHostAdminLibrary admin API. Queries use a
 * read-only IAppHostAdminManager on the APPHOST path. Each change opens an
 * AppHostWritableAdminManager whose CommitPath is the level built by GetConfPath, and ends with
 * CommitChanges. Virtual paths resolve to sites, applications and virtual directories through
 * FindDeepest and IsUnder, so a path belongs to its longest enclosing application and directory.
 * FindByType decides what counts as registered by matching type names from ApeRegistratorConst
 * whatever their version, so Register, Upgrade, UnRegister and GetApeStatus all see the same
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AppHostAdminLibrary;

namespace Talvotra.Ape.Manager
{
    /// <summary>
    /// Works on the IIS 7+ configuration (applicationHost.config and the sites' web.config files) through the
    /// admin API: sites and applications for listing, system.webServer modules and handlers for registration.
    /// In classic pipeline mode the system.web registration is reported in Inner.
    /// </summary>
    public class Iis7Metabase : IApeRgistrable, IWildcard, IManager
    {
        /// <summary>
        /// The server-wide configuration level; GetConfPath appends a site name and virtual path to
        /// it to address a site or application level.
        /// </summary>
        private const string CONF_PATH_APPHOST = "MACHINE/WEBROOT/APPHOST";

        private const string CONF_SECTION_SITES = "system.applicationHost/sites";
        private const string CONF_SECTION_APP_POOLS = "system.applicationHost/applicationPools";
        private const string CONF_SECTION_MODULES = "system.webServer/modules";
        private const string CONF_SECTION_HANDLERS = "system.webServer/handlers";
        private const string CONF_SECTION_CLASSIC_MODULES = "system.web/httpModules";
        private const string CONF_SECTION_CLASSIC_HANDLERS = "system.web/httpHandlers";
        private const string CONF_SECTION_GROUP_WEBSERVER = "system.webServer";
        private const string CONF_SECTION_APE = "TalvotraApe";

        /// <summary>
        /// Used only as the name of a newly added entry; FindWildcard recognises wildcard handlers
        /// by their path and ISAPI, not by this name.
        /// </summary>
        private const string WILDCARD_HANDLER_NAME = "ASP.NET-ISAPI-Wildcard";

        /// <summary>
        /// Virtual, like the writable factory below, so a subclass can supply its own manager;
        /// every public method obtains its manager through one of these two.
        /// </summary>
        public virtual IAppHostAdminManager GetAppHostAdminManager()
        {
            return new AppHostAdminManagerClass();
        }

        /// <summary>
        /// Changes made through the returned manager are written to the configuration file of confPath.
        /// </summary>
        public virtual AppHostWritableAdminManager GetAppHostWritableAdminManager(string confPath)
        {
            AppHostWritableAdminManager manager = new AppHostWritableAdminManagerClass();
            manager.CommitPath = confPath;
            return manager;
        }

        /// <summary>
        /// Returns every site in applicationHost.config with its name and bindings, in
        /// configuration order.
        /// </summary>
        public List<SiteInfo> GetSitesNames()
        {
            List<SiteInfo> siteNames = new List<SiteInfo>();
            IAppHostElementCollection sites = GetAppHostAdminManager().GetAdminSection(CONF_SECTION_SITES, CONF_PATH_APPHOST).Collection;
            for (int i = 0; i < sites.Count; i++)
            {
                IAppHostElement site = sites[i];
                SiteInfo info = new SiteInfo();
                info.SiteName = (string)site.GetPropertyByName("name").Value;
                info.SiteBindings = new List<string>();
                IAppHostElementCollection bindings = site.GetElementByName("bindings").Collection;
                for (int j = 0; j < bindings.Count; j++)
                {
                    // Same form as on IIS 6: "protocol:address:port:host".
                    info.SiteBindings.Add(bindings[j].GetPropertyByName("protocol").Value + ":" + bindings[j].GetPropertyByName("bindingInformation").Value);
                }
                siteNames.Add(info);
            }
            return siteNames;
        }

        /// <summary>
        /// The applications at or below the given virtual path; an application without a pool of its own
        /// uses the applicationDefaults of its site, then of the sites section.
        /// </summary>
        public List<ApplicationInfo> GetApplications(string siteName, string virtualPath)
        {
            // Walks all applications of the site and keeps those at or below the normalised
            // virtualPath.
            List<ApplicationInfo> apps = new List<ApplicationInfo>();
            IAppHostAdminManager manager = GetAppHostAdminManager();
            IAppHostElement sites = manager.GetAdminSection(CONF_SECTION_SITES, CONF_PATH_APPHOST);
            IAppHostElement site = GetSite(sites, siteName);
            string rootPath = VirtualDirInfo.Combine("/", virtualPath);
            IAppHostElementCollection children = site.Collection;
            for (int i = 0; i < children.Count; i++)
            {
                IAppHostElement app = children[i];
                string path = (string)app.GetPropertyByName("path").Value;
                // IsUnder needs an exact match or a "/" after the root, so with root "/shop" the
                // applications "/shop" and "/shop/cart" are kept but "/shopping" is not.
                if (!IsUnder(path, rootPath)) continue;

                string pool = GetAppPoolName(sites, site, app);
                // The application's folder is taken from its root virtual directory, the deepest
                // entry at or above "/".
                ApplicationInfo info = new ApplicationInfo(path, pool, GetPhysicalPath(FindDeepest(app.Collection, "/")));
                // The pipeline mode comes from the pool resolved above, so two applications of one
                // site can differ.
                info.IsIntegratedMode = IsIntegratedPool(manager, pool);
                apps.Add(info);
            }
            return apps;
        }

        public ApplicationInfo GetApplicationInfo(string siteName, string applicationName)
        {
            // Delegates to Iis6Metabse.FindApplicationInfo, passing this object.
            return Iis6Metabse.FindApplicationInfo(this, siteName, applicationName);
        }

        /// <summary>
        /// The virtual directories of an application other than its root.
        /// </summary>
        public List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName)
        {
            var virtualDirs = new List<VirtualDirInfo>();
            IAppHostElement site = GetSite(GetAppHostAdminManager().GetAdminSection(CONF_SECTION_SITES, CONF_PATH_APPHOST), siteName);
            // The application is matched by its exact path, case-insensitively; an unknown
            // application gives an empty list.
            IAppHostElement app = FindByProperty(site.Collection, "path", VirtualDirInfo.Combine("/", applicationName));
            if (app == null)
                return virtualDirs;
            IAppHostElementCollection dirs = app.Collection;
            for (int i = 0; i < dirs.Count; i++)
            {
                string path = (string)dirs[i].GetPropertyByName("path").Value;
                // The "/" directory is the application's own root and is skipped.
                if (path == "/") continue;
                // The directory path, which is relative to the application, is joined under the
                // application's path to give a site-relative virtual path.
                virtualDirs.Add(new VirtualDirInfo(VirtualDirInfo.Combine(VirtualDirInfo.Combine("/", applicationName), path), GetPhysicalPath(dirs[i])));
            }
            return virtualDirs;
        }

        /// <summary>
        /// Maps a virtual path as IIS does: the deepest application, its deepest virtual directory, then the
        /// rest of the path below that directory's folder.
        /// </summary>
        public string GetPhysicalPath(string siteName, string virtualPath)
        {
            // Trace for "/shop/img/logo" with application "/shop" holding directory "/img": inApp
            // becomes "/img/logo", the directory "/img" is chosen, rest is "logo", and the result
            // is that directory's folder plus "logo".
            string path = VirtualDirInfo.Combine("/", virtualPath);
            IAppHostElement site = GetSite(GetAppHostAdminManager().GetAdminSection(CONF_SECTION_SITES, CONF_PATH_APPHOST), siteName);
            IAppHostElement app = FindDeepest(site.Collection, path);
            // The application path is trimmed of its trailing "/" before its length is cut off, so
            // the root application "/" cuts nothing and the whole path stays.
            string inApp = VirtualDirInfo.Combine("/", path.Substring(((string)app.GetPropertyByName("path").Value).TrimEnd('/').Length));
            IAppHostElement dir = FindDeepest(app.Collection, inApp);
            string rest = inApp.Substring(((string)dir.GetPropertyByName("path").Value).TrimEnd('/').Length).Trim('/');
            string physicalPath = GetPhysicalPath(dir);
            // An empty rest means the path is the directory itself; otherwise its "/" separators
            // are turned into file-system separators.
            return rest.Length == 0 ? physicalPath : Path.Combine(physicalPath, rest.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Any failure, such as a missing site or a bad configuration file, is reported in Error instead of
        /// thrown; the admin API's message names the file and line.
        /// </summary>
        public ApeRegistrationStatus GetApeStatus(string siteName, string appName)
        {
            // Fields set before a failure stay set, so a partial status can be returned alongside
            // Error.
            var status = new ApeRegistrationStatus();
            try
            {
                IAppHostAdminManager manager = GetAppHostAdminManager();
                string confPath = GetConfPath(siteName, appName);
                // The mode is read first because it decides whether Inner is filled below.
                status.IntegratedMode = IsIntegratedMode(manager, siteName, appName);
                ReadRegistration(manager, confPath, CONF_SECTION_MODULES, CONF_SECTION_HANDLERS, status);
                // The wildcard mapping is looked for in system.webServer/handlers in both pipeline
                // modes.
                status.IsWildCardAspNetMapped = FindWildcard(manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection) >= 0;
                if (!status.IntegratedMode)
                {
                    // Classic mode runs the module from system.web, where Iis6Metabse registers it.
                    status.Inner = new ApeRegistrationStatus();
                    ReadRegistration(manager, confPath, CONF_SECTION_CLASSIC_MODULES, CONF_SECTION_CLASSIC_HANDLERS, status.Inner);
                }
            }
            catch (Exception ex)
            {
                status.Error = ex.Message;
            }

            return status;
        }

        /// <summary>
        /// Declares the system.webServer/TalvotraApe section in applicationHost.config and writes its schema
        /// (the attributes the module reads) to the schema folder beside it.
        /// </summary>
        public void RegisterApeSchema()
        {
            // Both the section declaration and the commit target the APPHOST level.
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(CONF_PATH_APPHOST);
            IAppHostConfigFile file = manager.ConfigManager.GetConfigFile(CONF_PATH_APPHOST);
            IAppHostSectionGroup root = file.RootSectionGroup;
            IAppHostSectionGroup webServer = null;
            // Finds the system.webServer section group among the root groups, creating it only
            // when absent.
            for (int i = 0; i < root.Count; i++)
            {
                if (root[i].Name == CONF_SECTION_GROUP_WEBSERVER)
                    webServer = root[i];
            }
            if (webServer == null)
                webServer = root.AddSectionGroup(CONF_SECTION_GROUP_WEBSERVER);

            bool declared = false;
            for (int i = 0; i < webServer.Sections.Count; i++)
            {
                if (webServer.Sections[i].Name == CONF_SECTION_APE)
                    declared = true;
            }
            // Declared at most once; with OverrideModeDefault "Allow" the section may also be set
            // in lower configuration files.
            if (!declared)
                webServer.Sections.AddSection(CONF_SECTION_APE).OverrideModeDefault = "Allow";

            // The schema folder is placed next to the file that holds the declaration.
            string schemaDir = Path.Combine(Path.GetDirectoryName(file.FilePath), "schema");
            Directory.CreateDirectory(schemaDir);
            // The schema file is rewritten on every call, declaring the string attributes Root and
            // InstallDir.
            new XDocument(new XElement("configSchema",
                new XElement("sectionSchema", new XAttribute("name", CONF_SECTION_GROUP_WEBSERVER + "/" + CONF_SECTION_APE),
                    new XElement("attribute", new XAttribute("name", "Root"), new XAttribute("type", "string")),
                    new XElement("attribute", new XAttribute("name", "InstallDir"), new XAttribute("type", "string")))))
                .Save(Path.Combine(schemaDir, CONF_SECTION_APE + "_schema.xml"));

            // The declaration is committed only after the schema file is written.
            manager.CommitChanges();
        }

        /// <summary>
        /// Sets InstallDir of the server-wide TalvotraApe section, where the module looks first.
        /// </summary>
        public void SetInstallDir(string installDir)
        {
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(CONF_PATH_APPHOST);
            // Needs RegisterApeSchema to have run first, since the section and its InstallDir
            // attribute are declared there.
            IAppHostElement section = manager.GetAdminSection(CONF_SECTION_GROUP_WEBSERVER + "/" + CONF_SECTION_APE, CONF_PATH_APPHOST);
            section.Properties["InstallDir"].Value = installDir;
            manager.CommitChanges();
        }

        /// <summary>
        /// Adds the module and handler only when no entry with the same base type exists, so calling it
        /// twice leaves one entry each and never changes an existing version.
        /// </summary>
        public void Register(string siteName, string path, string version)
        {
            // CommitPath is set to this site or application level, so the entries land in that
            // level's configuration.
            string confPath = GetConfPath(siteName, path);
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(confPath);

            IAppHostElementCollection modules = manager.GetAdminSection(CONF_SECTION_MODULES, confPath).Collection;
            // Matching is by short type name, so an entry of any version blocks adding another.
            if (FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE) < 0)
            {
                IAppHostElement module = modules.CreateNewElement("add");
                module.Properties["name"].Value = ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME;
                module.Properties["type"].Value = ApeRegistratorConst.GetTalvotraApeFullModuleType(version);
                // Index -1 appends the entry at the end of the collection.
                modules.AddElement(module, -1);
            }

            IAppHostElementCollection handlers = manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection;
            if (FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE) < 0)
            {
                IAppHostElement handler = handlers.CreateNewElement("add");
                handler.Properties["name"].Value = ApeRegistratorConst.TALVOTRA_APE_HANDLER_NAME;
                handler.Properties["path"].Value = ApeRegistratorConst.TALVOTRA_APE_HANDLER_EXT;
                handler.Properties["verb"].Value = ApeRegistratorConst.TALVOTRA_APE_HANDLER_VERB;
                handler.Properties["type"].Value = ApeRegistratorConst.GetTalvotraApeFullHandlerType(version);
                handlers.AddElement(handler, -1);
            }

            manager.CommitChanges();
        }

        /// <summary>
        /// Rewrites every matching entry to the new version but adds nothing.
        /// </summary>
        public void Upgrade(string siteName, string path, string version)
        {
            string confPath = GetConfPath(siteName, path);
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(confPath);

            IAppHostElementCollection modules = manager.GetAdminSection(CONF_SECTION_MODULES, confPath).Collection;
            // The search resumes at i + 1 because the rewritten type still contains the type name;
            // restarting at 0 would find the same entry forever.
            for (int i = FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE); i >= 0; i = FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE, i + 1))
                modules[i].Properties["type"].Value = ApeRegistratorConst.GetTalvotraApeFullModuleType(version);

            IAppHostElementCollection handlers = manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection;
            for (int i = FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE); i >= 0; i = FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE, i + 1))
                handlers[i].Properties["type"].Value = ApeRegistratorConst.GetTalvotraApeFullHandlerType(version);

            // One commit covers both the module and the handler changes.
            manager.CommitChanges();
        }

        public void UnRegister(string siteName, string path)
        {
            string confPath = GetConfPath(siteName, path);
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(confPath);

            IAppHostElementCollection modules = manager.GetAdminSection(CONF_SECTION_MODULES, confPath).Collection;
            // Each delete shifts later indices, so the search restarts from 0; the loop ends when
            // no matching entry remains.
            for (int i = FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE); i >= 0; i = FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE))
                modules.DeleteElement(i);

            IAppHostElementCollection handlers = manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection;
            for (int i = FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE); i >= 0; i = FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE))
                handlers.DeleteElement(i);

            manager.CommitChanges();
        }

        public bool IsWildcardMapped(string siteName, string path)
        {
            string confPath = GetConfPath(siteName, path);
            return FindWildcard(GetAppHostAdminManager().GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection) >= 0;
        }

        /// <summary>
        /// Adds a "*" handler to the ISAPI of the existing *.aspx handler, only when no wildcard ASP.NET
        /// handler exists yet.
        /// </summary>
        public void EnableWildcardMappig(string siteName, string path)
        {
            // Example: site "Default Web Site" and path "shop" address that application's own
            // configuration level.
            string confPath = GetConfPath(siteName, path);
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(confPath);
            IAppHostElementCollection handlers = manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection;
            // Skipped when a wildcard ASP.NET handler already exists, so repeated calls add only
            // one; the commit happens only when something was added.
            if (FindWildcard(handlers) < 0)
            {
                IAppHostElement handler = handlers.CreateNewElement("add");
                handler.Properties["name"].Value = WILDCARD_HANDLER_NAME;
                handler.Properties["path"].Value = "*";
                handler.Properties["verb"].Value = "*";
                handler.Properties["modules"].Value = "IsapiModule";
                // The *.aspx handler's ISAPI is reused so the wildcard runs through the same
                // aspnet_isapi.dll.
                handler.Properties["scriptProcessor"].Value = GetAspNetPath(handlers);
                handler.Properties["requireAccess"].Value = "None";
                handlers.AddElement(handler, -1);
                manager.CommitChanges();
            }
        }

        public void RemoveWildcardMappig(string siteName, string path)
        {
            string confPath = GetConfPath(siteName, path);
            AppHostWritableAdminManager manager = GetAppHostWritableAdminManager(confPath);
            IAppHostElementCollection handlers = manager.GetAdminSection(CONF_SECTION_HANDLERS, confPath).Collection;
            // Only the first wildcard entry found is removed per call.
            int index = FindWildcard(handlers);
            if (index >= 0)
            {
                handlers.DeleteElement(index);
                manager.CommitChanges();
            }
        }

        private static string GetConfPath(string siteName, string path)
        {
            // Any trailing "/" is trimmed, so a path that combines to "/" addresses the site level
            // itself, and a null path counts as the root.
            return (CONF_PATH_APPHOST + "/" + siteName + VirtualDirInfo.Combine("/", path ?? "")).TrimEnd('/');
        }

        /// <summary>
        /// Fills status from the first matching module and first matching handler in the given
        /// sections; further matches are not looked at.
        /// </summary>
        private static void ReadRegistration(IAppHostAdminManager manager, string confPath, string modulesSection, string handlersSection, ApeRegistrationStatus status)
        {
            IAppHostElementCollection modules = manager.GetAdminSection(modulesSection, confPath).Collection;
            int module = FindByType(modules, ApeRegistratorConst.TALVOTRA_APE_MODULE_TYPE);
            if (module >= 0)
            {
                status.ModuleRegistered = true;
                // The version is taken from the full type string of the first match.
                status.ModuleVersion = ApeRegistrationStatus.GetVersionFromTypeString((string)modules[module].GetPropertyByName("type").Value);
            }

            IAppHostElementCollection handlers = manager.GetAdminSection(handlersSection, confPath).Collection;
            int handler = FindByType(handlers, ApeRegistratorConst.TALVOTRA_APE_HANDLER_TYPE);
            if (handler >= 0)
            {
                status.HandlerRegistered = true;
                status.HandlerVersion = ApeRegistrationStatus.GetVersionFromTypeString((string)handlers[handler].GetPropertyByName("type").Value);
            }
        }

        /// <summary>
        /// The first entry from start on whose type contains the given type name, so any assembly version
        /// matches; -1 when there is none.
        /// </summary>
        private static int FindByType(IAppHostElementCollection collection, string typeName, int start = 0)
        {
            // Comparison is ordinal and case-sensitive; entries with no string type, such as
            // native modules, are skipped.
            for (int i = start; i < collection.Count; i++)
            {
                string type = collection[i].GetPropertyByName("type").Value as string;
                if (type != null && type.IndexOf(typeName, StringComparison.Ordinal) >= 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A wildcard ASP.NET handler is an entry whose path is exactly "*" and whose
        /// scriptProcessor mentions aspnet_isapi.dll, in any case; the first such index is
        /// returned, or -1.
        /// </summary>
        private static int FindWildcard(IAppHostElementCollection handlers)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                string script = handlers[i].GetPropertyByName("scriptProcessor").Value as string;
                if ("*" == handlers[i].GetPropertyByName("path").Value as string && script != null
                    && script.IndexOf("aspnet_isapi.dll", StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The ISAPI of the *.aspx handler (the last one found), or null when there is none.
        /// </summary>
        private static string GetAspNetPath(IAppHostElementCollection handlers)
        {
            // The loop does not stop at the first match, so a later *.aspx entry overrides an
            // earlier one.
            string aspNetPath = null;
            for (int i = 0; i < handlers.Count; i++)
            {
                string script = handlers[i].GetPropertyByName("scriptProcessor").Value as string;
                if (string.Equals(handlers[i].GetPropertyByName("path").Value as string, "*.aspx", StringComparison.OrdinalIgnoreCase)
                    && script != null && script.IndexOf("aspnet_isapi.dll", StringComparison.OrdinalIgnoreCase) >= 0)
                    aspNetPath = script;
            }
            return aspNetPath;
        }

        private bool IsIntegratedMode(IAppHostAdminManager manager, string siteName, string path)
        {
            IAppHostElement sites = manager.GetAdminSection(CONF_SECTION_SITES, CONF_PATH_APPHOST);
            IAppHostElement site = GetSite(sites, siteName);
            // Uses the deepest application containing the path, so a folder below an application
            // reports that application's pool.
            IAppHostElement app = FindDeepest(site.Collection, VirtualDirInfo.Combine("/", path ?? ""));
            return IsIntegratedPool(manager, GetAppPoolName(sites, site, app));
        }

        /// <summary>
        /// A pool runs the integrated pipeline unless its managedPipelineMode, or that of the pool defaults,
        /// is Classic.
        /// </summary>
        private static bool IsIntegratedPool(IAppHostAdminManager manager, string poolName)
        {
            IAppHostElement pools = manager.GetAdminSection(CONF_SECTION_APP_POOLS, CONF_PATH_APPHOST);
            // The pool defaults give the starting mode; a pool's own managedPipelineMode replaces
            // it only when set, and an unknown pool keeps the defaults.
            string mode = pools.GetElementByName("applicationPoolDefaults").GetPropertyByName("managedPipelineMode").Value as string;
            IAppHostElement pool = FindByProperty(pools.Collection, "name", poolName);
            if (pool != null && pool.GetPropertyByName("managedPipelineMode").Value != null)
                mode = (string)pool.GetPropertyByName("managedPipelineMode").Value;
            // Any value other than "Classic", including null, counts as integrated; for example
            // defaults "Integrated" with the pool set to "Classic" gives false.
            return !string.Equals(mode, "Classic", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetAppPoolName(IAppHostElement sites, IAppHostElement site, IAppHostElement app)
        {
            // Fallback order: the application's own pool, then the site's applicationDefaults,
            // then the sites section's applicationDefaults; null or empty moves to the next level,
            // and null is returned when all three are empty.
            string pool = app.GetPropertyByName("applicationPool").Value as string;
            if (string.IsNullOrEmpty(pool))
                pool = site.GetElementByName("applicationDefaults").GetPropertyByName("applicationPool").Value as string;
            if (string.IsNullOrEmpty(pool))
                pool = sites.GetElementByName("applicationDefaults").GetPropertyByName("applicationPool").Value as string;
            return pool;
        }

        private static string GetPhysicalPath(IAppHostElement virtualDir)
        {
            // Environment variables are expanded, so "%SystemDrive%\inetpub\wwwroot" becomes a
            // concrete drive path; a missing physicalPath gives an empty string.
            return Environment.ExpandEnvironmentVariables((string)virtualDir.GetPropertyByName("physicalPath").Value ?? "");
        }

        /// <summary>
        /// Site names compare case-insensitively, as in IIS; null when no site matches.
        /// </summary>
        private static IAppHostElement GetSite(IAppHostElement sites, string siteName)
        {
            return FindByProperty(sites.Collection, "name", siteName);
        }

        private static IAppHostElement FindByProperty(IAppHostElementCollection collection, string property, string value)
        {
            // Returns the first element whose property equals value, ignoring case; elements whose
            // property is not a string match only a null value.
            for (int i = 0; i < collection.Count; i++)
            {
                if (string.Equals(collection[i].GetPropertyByName(property).Value as string, value, StringComparison.OrdinalIgnoreCase))
                    return collection[i];
            }
            return null;
        }

        /// <summary>
        /// The application or virtual directory with the longest path at or above the given path.
        /// </summary>
        private static IAppHostElement FindDeepest(IAppHostElementCollection collection, string path)
        {
            // Starting length -1 lets even the root entry, whose trimmed path is empty, be chosen.
            // Example: with entries "/", "/shop" and "/shop/cart", the path "/shop/cart/x" picks
            // "/shop/cart"; null is returned when no entry encloses the path.
            IAppHostElement result = null;
            int length = -1;
            for (int i = 0; i < collection.Count; i++)
            {
                string p = (string)collection[i].GetPropertyByName("path").Value;
                if (IsUnder(path, p) && p.Length > length)
                {
                    result = collection[i];
                    length = p.Length;
                }
            }
            return result;
        }

        private static bool IsUnder(string path, string parent)
        {
            // A parent of "/" trims to empty and encloses every path; otherwise the path must
            // equal the parent or continue with "/" after it, ignoring case.
            string p = parent.TrimEnd('/');
            return p.Length == 0 || string.Equals(path, p, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
