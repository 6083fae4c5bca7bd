// Stand-in for IIS's Microsoft.Web.Administration (not to be had outside Windows with IIS).
// Only the members this repository calls. It reads and writes a real applicationHost.config-format
// XML file whose path is given by the environment variable TALVOTRA_APPHOST_CONFIG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        public const string ConfigVariable = "TALVOTRA_APPHOST_CONFIG";

        readonly string path;
        readonly XDocument doc;

        public ServerManager()
        {
            path = ConfigPath();
            doc = XDocument.Load(path, LoadOptions.PreserveWhitespace);
        }

        /// <summary>The applicationHost.config in use; FileNotFoundException when none is set or found.</summary>
        public static string ConfigPath()
        {
            string p = Environment.GetEnvironmentVariable(ConfigVariable);
            if (string.IsNullOrEmpty(p) || !File.Exists(p))
                throw new FileNotFoundException("IIS configuration not found; set " + ConfigVariable, p);
            return Path.GetFullPath(p);
        }

        internal string BaseDirectory { get { return Path.GetDirectoryName(path); } }

        public SiteCollection Sites
        {
            get
            {
                XElement sites = doc.Root.Element("system.applicationHost")?.Element("sites");
                return new SiteCollection(this, sites == null ? new XElement[0] : sites.Elements("site"));
            }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(doc.Root);
        }

        public void CommitChanges()
        {
            doc.Save(path);
        }

        public void Dispose() { }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        readonly List<Site> sites;

        internal SiteCollection(ServerManager manager, IEnumerable<XElement> elements)
        {
            sites = elements.Select(e => new Site(manager, e)).ToList();
        }

        public Site this[string name]
        {
            get { return sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Site> GetEnumerator() { return sites.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Site
    {
        readonly ServerManager manager;
        readonly XElement element;

        internal Site(ServerManager manager, XElement element)
        {
            this.manager = manager;
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("name"); } }
        public long Id { get { return (long?)element.Attribute("id") ?? 0; } }

        public IEnumerable<Binding> Bindings
        {
            get
            {
                XElement b = element.Element("bindings");
                return b == null ? new Binding[0] : b.Elements("binding").Select(e => new Binding(e)).ToList();
            }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(element.Elements("application").Select(e => new Application(manager, e))); }
        }
    }

    public sealed class Binding
    {
        internal Binding(XElement e)
        {
            Protocol = (string)e.Attribute("protocol");
            BindingInformation = (string)e.Attribute("bindingInformation");
        }

        public string Protocol { get; private set; }
        public string BindingInformation { get; private set; }

        /// <summary>"protocol:address:port:host", e.g. "http:127.0.0.1:8080:".</summary>
        public override string ToString() { return Protocol + ":" + BindingInformation; }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        readonly List<Application> apps;
        internal ApplicationCollection(IEnumerable<Application> apps) { this.apps = apps.ToList(); }

        public Application this[string path]
        {
            get { return apps.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Application> GetEnumerator() { return apps.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Application
    {
        readonly ServerManager manager;
        readonly XElement element;

        internal Application(ServerManager manager, XElement element)
        {
            this.manager = manager;
            this.element = element;
        }

        public string Path { get { return (string)element.Attribute("path"); } }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(element.Elements("virtualDirectory").Select(e => new VirtualDirectory(manager, e))); }
        }
    }

    public sealed class VirtualDirectoryCollection : IEnumerable<VirtualDirectory>
    {
        readonly List<VirtualDirectory> dirs;
        internal VirtualDirectoryCollection(IEnumerable<VirtualDirectory> dirs) { this.dirs = dirs.ToList(); }

        public VirtualDirectory this[string path]
        {
            get { return dirs.FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<VirtualDirectory> GetEnumerator() { return dirs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class VirtualDirectory
    {
        readonly ServerManager manager;
        readonly XElement element;

        internal VirtualDirectory(ServerManager manager, XElement element)
        {
            this.manager = manager;
            this.element = element;
        }

        public string Path { get { return (string)element.Attribute("path"); } }

        /// <summary>
        /// The physical path with %VARIABLES% expanded; a relative path is taken from the folder of the
        /// configuration file, so the sample configuration works wherever the repository lies.
        /// </summary>
        public string PhysicalPath
        {
            get
            {
                string p = Environment.ExpandEnvironmentVariables((string)element.Attribute("physicalPath") ?? "");
                return System.IO.Path.GetFullPath(System.IO.Path.Combine(manager.BaseDirectory, p));
            }
        }
    }
}
