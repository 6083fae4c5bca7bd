/*
 * Reads and writes the Zoo section of the IIS configuration as plain XML. applicationHost.config
 * is loaded once into _appHost and saved whole after each change, while each web.config is loaded
 * afresh per call and saved by the method that changed it. ServerManager serves only to map a
 * "site/path" to the web.config of its enclosing application (AppConfigPath) or of its own folder
 * (NodeConfigPath). Section and Child create missing elements only on write paths, so reads of
 * absent settings give null, false or empty arrays. Edits made to applicationHost.config elsewhere
 * are overwritten by the next save unless RefreshServerManager runs first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Web.Administration;

namespace Talvotra.Zoo.Helper
{
    /// <summary>
    /// The Zoo configuration of the local IIS, kept in the section system.webServer/zoo:
    /// in applicationHost.config the engines (engines/engine), the server's web console switch
    /// (enableConsole) and the engines allowed per site (sites/site/engine); in a web.config the
    /// node's console switch, the applications of an application (applications/application) and
    /// the applications whose handlers are turned off below it (handlers/remove).
    /// Paths are "Site name/virtual/path"; "" is the server.
    /// </summary>
    public class ServerAPI : IServerAPI
    {
        private ServerManager _serverManager;
        private XDocument _appHost;

        public ServerAPI()
        {
            RefreshServerManager();
        }

        /// <summary>
        /// Reads the IIS configuration again, e.g. after it changed outside.
        /// </summary>
        public void RefreshServerManager()
        {
            _serverManager = new ServerManager();
            _appHost = XDocument.Load(ServerManager.ConfigPath());
        }

        public string GetZooModuleVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public bool IsLocalServer()
        {
            return true;
        }

        public bool IsInstalled()
        {
            // Installed means applicationHost.config has a system.webServer/zoo element, empty or
            // not.
            return Section(_appHost, false) != null;
        }

        public bool OnIISExpress()
        {
            return false;
        }

        #region Engines

        public ZooEngine[] GetEngines()
        {
            XElement engines = Section(_appHost, false)?.Element("engines");
            // No section or no engines element gives an empty array, never null.
            return engines == null ? new ZooEngine[0] : engines.Elements("engine").Select(ReadEngine).ToArray();
        }

        public ZooEngine GetEngine(string name)
        {
            // Names match case-insensitively; null when no engine has the name.
            return GetEngines().FirstOrDefault(e => String.Equals(e.name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void SetEngines(ZooEngine[] userEngines)
        {
            XElement engines = Child(Section(_appHost, true), "engines");
            // Every engine element is dropped and rewritten in array order, so engines missing
            // from userEngines are deleted.
            engines.RemoveNodes();
            foreach (ZooEngine engine in userEngines)
                engines.Add(WriteEngine(engine));
            SaveAppHost();
        }

        public bool SetEngine(ZooEngine engine)
        {
            // The stored engine with the same name, in any case, is removed and the new one
            // appended, so an updated engine moves to the end: with a, b, c stored, SetEngine(b)
            // saves a, c, b.
            List<ZooEngine> engines = GetEngines().Where(e => !String.Equals(e.name, engine.name, StringComparison.OrdinalIgnoreCase)).ToList();
            engines.Add(engine);
            SetEngines(engines.ToArray());
            return true;
        }

        public bool RemoveEngine(ZooEngine engine)
        {
            ZooEngine[] engines = GetEngines();
            ZooEngine[] rest = engines.Where(e => !String.Equals(e.name, engine.name, StringComparison.OrdinalIgnoreCase)).ToArray();
            SetEngines(rest);
            // False when no stored name matched; the file is saved either way.
            return rest.Length < engines.Length;
        }

        public ZooEngine SwicthEngine(ZooEngine engine)
        {
            // The engine must already be stored under this name; the stored copy's flag is
            // flipped, not the argument's.
            ZooEngine stored = GetEngine(engine.name);
            stored.disabled = !stored.disabled;
            SetEngine(stored);
            return stored;
        }

        public bool IsEnginesEnabled()
        {
            return GetEngines().Any(e => !e.disabled);
        }

        /// <summary>
        /// The enabled engines that the path's site allows; all enabled engines when the site has
        /// no list.
        /// </summary>
        public ZooEngine[] GetEnabledEnginesForPath(string path)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(path, out siteName, out virtualPath);
            ZooEngine[] engines = GetEngines().Where(e => !e.disabled).ToArray();
            XElement site = SiteElement(siteName, false);
            // Without a site element every enabled engine is allowed, whereas a site element with
            // no engine children allows none.
            if (site == null)
                return engines;
            string[] allowed = site.Elements("engine").Select(e => (string)e.Attribute("name")).ToArray();
            // Example: stored a, B (disabled) and c, and the site lists A and b: B drops out as
            // disabled and c as unlisted, leaving a.
            return engines.Where(e => allowed.Contains(e.name, StringComparer.OrdinalIgnoreCase)).ToArray();
        }

        public void SetEnabledEnginesForSite(string siteId, string[] engineNames)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(siteId, out siteName, out virtualPath);
            XElement site = SiteElement(siteName, true);
            // The site's list is replaced, not merged; an empty engineNames leaves an empty site
            // element, which GetEnabledEnginesForPath reads as no engine allowed.
            site.Elements("engine").Remove();
            foreach (string name in engineNames)
                site.Add(new XElement("engine", new XAttribute("name", name)));
            SaveAppHost();
        }

        private XElement SiteElement(string siteName, bool create)
        {
            XElement sites = Section(_appHost, create);
            sites = sites == null ? null : create ? Child(sites, "sites") : sites.Element("sites");
            if (sites == null)
                return null;
            XElement site = sites.Elements("site").FirstOrDefault(s => String.Equals((string)s.Attribute("name"), siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null && create)
                sites.Add(site = new XElement("site", new XAttribute("name", siteName)));
            return site;
        }

        private static ZooEngine ReadEngine(XElement e)
        {
            ZooEngine engine = new ZooEngine();
            foreach (PropertyInfo p in typeof(ZooEngine).GetProperties())
            {
                XAttribute a = e.Attribute(p.Name);
                if (a != null)
                    p.SetValue(engine, Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture), null);
            }
            engine.environmentVariables = ReadEnvs(e);
            return engine;
        }

        private static XElement WriteEngine(ZooEngine engine)
        {
            XElement e = new XElement("engine");
            foreach (PropertyInfo p in typeof(ZooEngine).GetProperties())
            {
                object value = p.GetValue(engine, null);
                if (value != null)
                    e.SetAttributeValue(p.Name, value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            WriteEnvs(e, engine.environmentVariables);
            return e;
        }

        #endregion

        #region Web console

        public bool IsWebConsoleEnabled(string path)
        {
            // "" reads the server setting from applicationHost.config and any other path reads
            // that folder's web.config; a missing file, section or attribute counts as disabled.
            XElement section = Section(path == "" ? _appHost : LoadWebConfig(NodeConfigPath(path)), false);
            // The bool? cast gives null for a missing attribute and throws FormatException on text
            // that is not a boolean.
            return section != null && (bool?)section.Attribute("enableConsole") == true;
        }

        public void SetWebConsoleEnabled(string path, bool enabled)
        {
            if (path == "")
            {
                Section(_appHost, true).SetAttributeValue("enableConsole", enabled ? "true" : "false");
                SaveAppHost();
                return;
            }
            string file = NodeConfigPath(path);
            XDocument doc = LoadWebConfig(file);
            // Saving creates the folder's web.config when none existed, holding the configuration
            // root and this section.
            Section(doc, true).SetAttributeValue("enableConsole", enabled ? "true" : "false");
            doc.Save(file);
        }

        /// <summary>
        /// Removes the console address from the stored application, once its console is closed.
        /// </summary>
        public void RemoveWebConsoleUrl(string path, ZooApp app, string webConsoleUrl)
        {
            List<ZooApp> apps = ReadApps(path);
            // App names match exactly, case included; only the variable with the console name and
            // this exact URL is dropped, and other variables stay.
            foreach (ZooApp stored in apps.Where(a => a.Name == app.Name))
                stored.Envs = stored.Envs.Where(e => !(String.Equals(e.Name, ZooApp.CONSOLE_URL_ENV_NAME, StringComparison.OrdinalIgnoreCase) && e.Value == webConsoleUrl)).ToArray();
            WriteApps(path, apps);
        }

        #endregion

        #region Applications

        /// <summary>
        /// The applications of the application at serverPath; physicalPath is the folder they
        /// run in.
        /// </summary>
        public ZooApp[] GetApps(string serverPath, string physicalPath)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(serverPath, out siteName, out virtualPath);
            List<ZooApp> apps = ReadApps(serverPath);
            foreach (ZooApp app in apps)
            {
                app.siteName = siteName;
                // The site root's empty virtual path is given as "/".
                app.virtualPath = virtualPath == "" ? "/" : virtualPath;
                app.physicalPath = physicalPath;
                // Engine is null when EngineName names no stored engine.
                app.Engine = GetEngine(app.EngineName);
                app.UpdateEnvsWithEngineEnvs();
            }
            return apps.ToArray();
        }

        public void SetApp(string path, ZooApp app)
        {
            List<ZooApp> apps = ReadApps(path);
            // An existing application is replaced in place, keeping its position, unlike
            // SetEngine, which moves the entry to the end.
            int i = apps.FindIndex(a => a.Name == app.Name);
            if (i >= 0)
                apps[i] = app;
            else
                apps.Add(app);
            WriteApps(path, apps);
        }

        public void SetApps(string path, ZooApp[] apps)
        {
            WriteApps(path, apps.ToList());
        }

        public ZooApp CreateAndSaveApp(string path, string appName)
        {
            ZooApp app = new ZooApp();
            app.Name = appName;
            // Stored at once; if EngineName is null, the engine attribute is written as "".
            SetApp(path, app);
            return app;
        }

        public void DeleteApp(string path, ZooApp zooApp)
        {
            WriteApps(path, ReadApps(path).Where(a => a.Name != zooApp.Name).ToList());
        }

        private List<ZooApp> ReadApps(string path)
        {
            // Applications come from the web.config of the IIS application enclosing the path, not
            // from the path's own folder.
            XElement apps = Section(LoadWebConfig(AppConfigPath(path)), false)?.Element("applications");
            List<ZooApp> res = new List<ZooApp>();
            if (apps == null)
                return res;
            foreach (XElement e in apps.Elements("application"))
            {
                ZooApp app = new ZooApp();
                app.Name = (string)e.Attribute("name");
                app.EngineName = (string)e.Attribute("engine");
                // A missing path attribute is passed on as "".
                app.SetPath((string)e.Attribute("path") ?? "");
                app.Envs = ReadEnvs(e);
                res.Add(app);
            }
            return res;
        }

        /// <summary>
        /// Only the application's own variables are stored; those of its engine come from the
        /// engine.
        /// </summary>
        private void WriteApps(string path, List<ZooApp> apps)
        {
            string file = AppConfigPath(path);
            XDocument doc = LoadWebConfig(file);
            XElement section = Child(Section(doc, true), "applications");
            // Only the applications element is cleared; other children of the zoo section, such as
            // handlers, are kept.
            section.RemoveNodes();
            foreach (ZooApp app in apps)
            {
                XElement e = new XElement("application",
                    new XAttribute("name", app.Name ?? ""),
                    new XAttribute("engine", app.EngineName ?? ""),
                    new XAttribute("path", app.PathAsString()));
                WriteEnvs(e, app.GetAppOnlyEnvs());
                section.Add(e);
            }
            doc.Save(file);
        }

        #endregion

        #region Application handlers

        public bool IsAppHandlersEnabled(string serverPath, ZooApp app)
        {
            // Enabled means no remove element names the app in that folder's web.config.
            return HandlerRemoval(LoadWebConfig(NodeConfigPath(serverPath)), app, false) == null;
        }

        public void UpdateAppHandlers(string serverPath, ZooApp app, bool enable)
        {
            string file = NodeConfigPath(serverPath);
            XDocument doc = LoadWebConfig(file);
            // Disabling creates the remove element if needed, while enabling only looks it up and
            // deletes it. The file is saved in both cases, which writes a bare web.config when
            // none existed.
            XElement removal = HandlerRemoval(doc, app, !enable);
            if (enable && removal != null)
                removal.Remove();
            doc.Save(file);
        }

        private static XElement HandlerRemoval(XDocument doc, ZooApp app, bool create)
        {
            XElement handlers = Section(doc, create);
            handlers = handlers == null ? null : create ? Child(handlers, "handlers") : handlers.Element("handlers");
            if (handlers == null)
                return null;
            // Application names match exactly, case included.
            XElement removal = handlers.Elements("remove").FirstOrDefault(r => (string)r.Attribute("application") == app.Name);
            if (removal == null && create)
                handlers.Add(removal = new XElement("remove", new XAttribute("application", app.Name)));
            return removal;
        }

        #endregion

        #region Sites

        /// <summary>
        /// The site's bindings as "protocol:address:port:host".
        /// </summary>
        public string[] GetBindingsForSite(string path)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(path, out siteName, out virtualPath);
            return _serverManager.Sites[siteName].Bindings.Select(b => b.ToString()).ToArray();
        }

        public string GetUrlForBinding(string binding, string virtualPath)
        {
            string[] parts = binding.Split(':');
            string host = parts[3].Length > 0 ? parts[3] : parts[1].Length > 0 && parts[1] != "*" ? parts[1] : "localhost";
            return String.Format("{0}://{1}:{2}/{3}", parts[0], host, parts[2], virtualPath.TrimStart('/'));
        }

        #endregion

        #region Configuration files

        private static XElement Section(XDocument doc, bool create)
        {
            // doc.Root must exist; LoadWebConfig supplies one for missing files.
            XElement webServer = create ? Child(doc.Root, "system.webServer") : doc.Root.Element("system.webServer");
            if (webServer == null)
                return null;
            return create ? Child(webServer, "zoo") : webServer.Element("zoo");
        }

        private static XElement Child(XElement parent, string name)
        {
            // An existing element is reused, so repeated writes never duplicate sections or lists.
            XElement child = parent.Element(name);
            if (child == null)
                parent.Add(child = new XElement(name));
            return child;
        }

        private static ZooEnv[] ReadEnvs(XElement parent)
        {
            XElement envs = parent.Element("environmentVariables");
            // A missing value attribute gives a null Value.
            return envs == null ? new ZooEnv[0] : envs.Elements("add").Select(e => new ZooEnv { Name = (string)e.Attribute("name"), Value = (string)e.Attribute("value") }).ToArray();
        }

        private static void WriteEnvs(XElement parent, ZooEnv[] envs)
        {
            // Nothing is written for no variables, and ReadEnvs reads the missing element back as
            // an empty array.
            if (envs == null || envs.Length == 0)
                return;
            parent.Add(new XElement("environmentVariables",
                envs.Select(e => new XElement("add", new XAttribute("name", e.Name), new XAttribute("value", e.Value ?? "")))));
        }

        private void SaveAppHost()
        {
            _appHost.Save(ServerManager.ConfigPath());
        }

        private static XDocument LoadWebConfig(string file)
        {
            // A missing file yields an in-memory document with a bare configuration root, which
            // reaches disk only if a caller saves it.
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
        }

        /// <summary>
        /// The web.config of the application that holds the path.
        /// </summary>
        private string AppConfigPath(string path)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(path, out siteName, out virtualPath);
            // The longest application path containing virtualPath wins: with applications "/" and
            // "/shop", "/shop/cart" resolves to /shop. The root application matches any path,
            // since IsUnder treats its trimmed path "" as every path's parent.
            Application app = _serverManager.Sites[siteName].Applications
                .Where(a => IsUnder(virtualPath, a.Path))
                .OrderByDescending(a => a.Path.Length).First();
            // The web.config sits in the physical folder of the application's root virtual
            // directory.
            return Path.Combine(app.VirtualDirectories["/"].PhysicalPath, "web.config");
        }

        /// <summary>
        /// The web.config of the folder the path names.
        /// </summary>
        private string NodeConfigPath(string path)
        {
            string siteName, virtualPath;
            Util.SplitSiteNameAndPath(path, out siteName, out virtualPath);
            string best = null, folder = null;
            foreach (Application app in _serverManager.Sites[siteName].Applications)
                foreach (VirtualDirectory dir in app.VirtualDirectories)
                {
                    // A joined path of "/" trims to "", which IsUnder takes as a parent of every
                    // path.
                    string dirPath = Util.JoinPath(app.Path, dir.Path).TrimEnd('/');
                    if (IsUnder(virtualPath, dirPath) && (best == null || dirPath.Length > best.Length))
                    {
                        best = dirPath;
                        // The folder is the directory's physical path plus the part of virtualPath
                        // below it: "/shop/css/" under "/shop" adds "css", while an exact match
                        // adds "" and leaves the physical path as it is.
                        folder = Path.Combine(dir.PhysicalPath, virtualPath.TrimEnd('/').Substring(dirPath.Length).TrimStart('/'));
                    }
                }
            return Path.Combine(folder, "web.config");
        }

        private static bool IsUnder(string virtualPath, string parent)
        {
            parent = parent.TrimEnd('/');
            virtualPath = virtualPath.TrimEnd('/');
            // Appending "/" keeps siblings apart: "/shopping" is not under "/shop", while "/shop"
            // and "/SHOP/x" are.
            return parent == "" || String.Equals(virtualPath, parent, StringComparison.OrdinalIgnoreCase)
                || virtualPath.StartsWith(parent + "/", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
