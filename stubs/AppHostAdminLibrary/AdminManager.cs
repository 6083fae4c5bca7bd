// Stand-in for IIS's AppHostAdminLibrary (the COM configuration admin API, nativerd/ahadmin), not to be had
// outside Windows with IIS. Only the members this repository calls. It works on the applicationHost.config named
// by the environment variable TALVOTRA_APPHOST_CONFIG (the same file as the Microsoft.Web.Administration
// stand-in), on the web.config files in the sites' folders, and, with the pathMapper "AdministrationConfig",
// on the administration.config beside applicationHost.config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace AppHostAdminLibrary
{
    public interface IAppHostAdminManager
    {
        IAppHostElement GetAdminSection(string bstrSectionName, string bstrPath);
        void SetMetadata(string bstrMetadataType, object value);
        IAppHostConfigManager ConfigManager { get; }
    }

    public interface IAppHostWritableAdminManager : IAppHostAdminManager
    {
        void CommitChanges();
        string CommitPath { get; set; }
    }

    public interface AppHostAdminManager : IAppHostAdminManager { }

    public interface AppHostWritableAdminManager : IAppHostWritableAdminManager { }

    public class AppHostAdminManagerClass : AppHostAdminManager
    {
        readonly Store store = new Store(false);

        public IAppHostElement GetAdminSection(string bstrSectionName, string bstrPath) { return store.GetAdminSection(bstrSectionName, bstrPath); }
        public void SetMetadata(string bstrMetadataType, object value) { store.Metadata[bstrMetadataType] = value; }
        public IAppHostConfigManager ConfigManager { get { return new ConfigManager(store); } }
    }

    /// <summary>Changes stay in memory until CommitChanges; they go to the file of CommitPath (else of the section's path).</summary>
    public class AppHostWritableAdminManagerClass : AppHostWritableAdminManager
    {
        readonly Store store = new Store(true);

        public IAppHostElement GetAdminSection(string bstrSectionName, string bstrPath) { return store.GetAdminSection(bstrSectionName, bstrPath); }
        public void SetMetadata(string bstrMetadataType, object value) { store.Metadata[bstrMetadataType] = value; }
        public IAppHostConfigManager ConfigManager { get { return new ConfigManager(store); } }
        public string CommitPath { get { return store.CommitPath; } set { store.CommitPath = value; } }
        public void CommitChanges() { store.Commit(); }
    }

    internal sealed class ConfigFile
    {
        internal ConfigFile(string path, XDocument doc) { Path = path; Doc = doc; }
        internal readonly string Path;
        internal readonly XDocument Doc;
        internal bool Dirty;
    }

    /// <summary>The files one admin manager has loaded, and the mapping of configuration paths to them.</summary>
    internal sealed class Store
    {
        const string AppHostPath = "MACHINE/WEBROOT/APPHOST";
        const string WebRootPath = "MACHINE/WEBROOT";
        // Element names that are collection entries; every other child element is a child element.
        static readonly string[] ItemNames = { "add", "site", "application", "virtualDirectory", "binding" };

        readonly bool writable;
        readonly Dictionary<string, ConfigFile> files = new Dictionary<string, ConfigFile>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
        internal string CommitPath;

        internal Store(bool writable) { this.writable = writable; }

        /// <summary>
        /// Real IIS tells collection entries from child elements by its configuration schema, per
        /// collection and including custom entry names. This stub goes by the element name alone,
        /// the same way for every section.
        /// </summary>
        internal static bool IsItem(string name) { return ItemNames.Contains(name); }

        static string AppHostFile()
        {
            string p = Environment.GetEnvironmentVariable("TALVOTRA_APPHOST_CONFIG");
            if (string.IsNullOrEmpty(p) || !File.Exists(p))
                throw new FileNotFoundException("IIS configuration not found; set TALVOTRA_APPHOST_CONFIG", p);
            return Path.GetFullPath(p);
        }

        internal static COMException Error(string file, int line, string message, uint hresult)
        {
            return new COMException(string.Format("Filename: {0}\r\nLine number: {1}\r\nError: {2}\r\n\r\n", file, line, message), unchecked((int)hresult));
        }

        /// <summary>The loaded file; a missing one is null, or an empty configuration when create is set.</summary>
        internal ConfigFile Load(string file, bool create)
        {
            ConfigFile cf;
            if (files.TryGetValue(file, out cf))
                return cf;
            XDocument doc;
            if (File.Exists(file))
            {
                try { doc = XDocument.Load(file, LoadOptions.SetLineInfo); }
                catch (XmlException ex) { throw Error(file, ex.LineNumber, "Configuration file is not well-formed XML", 0x8007000D); }
            }
            else if (create)
                doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("configuration"));
            else
                return null;
            cf = new ConfigFile(file, doc);
            files[file] = cf;
            return cf;
        }

        internal void Commit()
        {
            foreach (ConfigFile cf in files.Values.Where(f => f.Dirty))
            {
                cf.Doc.Save(cf.Path);
                cf.Dirty = false;
            }
        }

        /// <summary>
        /// The files whose sections, merged in this order, give the configuration at a path; the last one is
        /// the path's own file: applicationHost.config, then the web.config of each folder down to the path.
        /// </summary>
        internal List<string> Files(string configPath)
        {
            string p = configPath.TrimEnd('/');
            if (p.Equals(WebRootPath, StringComparison.OrdinalIgnoreCase))
            {
                object mapper;
                if (Metadata.TryGetValue("pathMapper", out mapper) && "AdministrationConfig".Equals(mapper))
                    return new List<string> { Path.Combine(Path.GetDirectoryName(AppHostFile()), "administration.config") };
                throw new NotSupportedException("The root web.config (MACHINE/WEBROOT) is not stood in for; only the pathMapper AdministrationConfig.");
            }
            if (!p.StartsWith(AppHostPath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unknown configuration path: " + configPath);
            string apphost = AppHostFile();
            List<string> list = new List<string> { apphost };
            string rest = p.Substring(AppHostPath.Length).TrimStart('/');
            if (rest.Length == 0)
                return list;
            int slash = rest.IndexOf('/');
            string site = slash < 0 ? rest : rest.Substring(0, slash);
            string vpath = "";
            list.Add(Path.Combine(PhysicalFolder(apphost, site, "/"), "web.config"));
            foreach (string part in (slash < 0 ? "" : rest.Substring(slash)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                vpath += "/" + part;
                list.Add(Path.Combine(PhysicalFolder(apphost, site, vpath), "web.config"));
            }
            return list;
        }

        static bool IsUnder(string vpath, string parent)
        {
            string p = parent.TrimEnd('/');
            return p.Length == 0 || vpath.Equals(p, StringComparison.OrdinalIgnoreCase) || vpath.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The folder of a site's virtual path: the deepest application, its deepest virtual directory, and the rest.</summary>
        string PhysicalFolder(string apphost, string site, string vpath)
        {
            XElement siteElement = Load(apphost, false).Doc.Root.Element("system.applicationHost")?.Element("sites")?.Elements("site")
                .FirstOrDefault(s => string.Equals((string)s.Attribute("name"), site, StringComparison.OrdinalIgnoreCase));
            if (siteElement == null)
                throw new ArgumentException("No site named " + site);
            XElement app = siteElement.Elements("application").Where(a => IsUnder(vpath, (string)a.Attribute("path") ?? "/"))
                .OrderByDescending(a => ((string)a.Attribute("path")).Length).FirstOrDefault();
            if (app == null)
                throw new ArgumentException("No application for " + site + vpath);
            string inApp = vpath.Substring(((string)app.Attribute("path")).TrimEnd('/').Length);
            if (inApp.Length == 0) inApp = "/";
            XElement vdir = app.Elements("virtualDirectory").Where(d => IsUnder(inApp, (string)d.Attribute("path") ?? "/"))
                .OrderByDescending(d => ((string)d.Attribute("path")).Length).First();
            string folder = ResolvePhysicalPath(Environment.ExpandEnvironmentVariables((string)vdir.Attribute("physicalPath")));
            string remainder = inApp.Substring(((string)vdir.Attribute("path")).TrimEnd('/').Length).Trim('/');
            return remainder.Length == 0 ? folder : Path.Combine(folder, remainder.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>A relative physical path is taken from the folder of applicationHost.config, as in the MWA stand-in.</summary>
        internal string ResolvePhysicalPath(string physicalPath)
        {
            if (string.IsNullOrEmpty(physicalPath) || physicalPath.Contains("%") || Path.IsPathRooted(physicalPath))
                return physicalPath;
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(AppHostFile()), physicalPath));
        }

        internal static XElement Find(XElement root, string sectionName, bool create)
        {
            XElement e = root;
            foreach (string part in sectionName.Split('/'))
            {
                XElement next = e.Element(part);
                if (next == null)
                {
                    if (!create) return null;
                    next = new XElement(part);
                    e.Add(next);
                }
                e = next;
            }
            return e;
        }

        internal IAppHostElement GetAdminSection(string sectionName, string path)
        {
            // Sections of system.applicationHost live in applicationHost.config only.
            List<string> chain = sectionName.StartsWith("system.applicationHost/", StringComparison.OrdinalIgnoreCase)
                ? Files(AppHostPath) : Files(path);
            List<ConfigFile> loaded = chain.Select(f => Load(f, false)).Where(f => f != null).ToList();
            ConfigFile target = null;
            if (writable)
                target = sectionName.StartsWith("system.applicationHost/", StringComparison.OrdinalIgnoreCase)
                    ? Load(chain[0], true) : Load(Files(CommitPath ?? path).Last(), true);
            Section section = new Section(this, sectionName, target);
            foreach (ConfigFile cf in loaded)
                section.Merge(cf);
            return section;
        }

        internal ConfigFile ConfigFileFor(string configPath)
        {
            return Load(Files(configPath).Last(), writable);
        }
    }
}
