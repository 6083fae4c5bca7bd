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
                return new SiteCollection((sites == null ? new XElement[0] : sites.Elements("site")).Select(e => new Site(this, e)));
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

        /// <summary>
        /// Dispose releases nothing in this stub. The real ServerManager frees the configuration
        /// resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>An element of the configuration file: its XML, and the server manager for those that need it.</summary>
    public abstract class ConfigurationElement
    {
        internal readonly ServerManager Manager;
        internal readonly XElement Element;

        internal ConfigurationElement(ServerManager manager, XElement element)
        {
            Manager = manager;
            Element = element;
        }
    }

    /// <summary>Elements looked up by the value of one attribute (a site's name, an application's path…).</summary>
    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        readonly List<T> items;
        readonly string key;
        readonly StringComparison comparison;

        internal ConfigurationElementCollectionBase(IEnumerable<T> items, string key, StringComparison comparison)
        {
            this.items = items.ToList();
            this.key = key;
            this.comparison = comparison;
        }

        public T this[string name]
        {
            get { return items.FirstOrDefault(i => string.Equals((string)i.Element.Attribute(key), name, comparison)); }
        }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(IEnumerable<Site> sites) : base(sites, "name", StringComparison.OrdinalIgnoreCase) { }
    }

    public sealed class Site : ConfigurationElement
    {
        internal Site(ServerManager manager, XElement element) : base(manager, element) { }

        public string Name { get { return (string)Element.Attribute("name"); } }
        public long Id { get { return (long?)Element.Attribute("id") ?? 0; } }

        public IEnumerable<Binding> Bindings
        {
            get
            {
                XElement b = Element.Element("bindings");
                return b == null ? new Binding[0] : b.Elements("binding").Select(e => new Binding(e)).ToList();
            }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element.Elements("application").Select(e => new Application(Manager, e))); }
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

    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(IEnumerable<Application> apps) : base(apps, "path", StringComparison.OrdinalIgnoreCase) { }
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(ServerManager manager, XElement element) : base(manager, element) { }

        public string Path { get { return (string)Element.Attribute("path"); } }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element.Elements("virtualDirectory").Select(e => new VirtualDirectory(Manager, e))); }
        }
    }

    public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(IEnumerable<VirtualDirectory> dirs) : base(dirs, "path", StringComparison.OrdinalIgnoreCase) { }
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(ServerManager manager, XElement element) : base(manager, element) { }

        public string Path { get { return (string)Element.Attribute("path"); } }

        /// <summary>
        /// The physical path with %VARIABLES% expanded; a relative path is taken from the folder of the
        /// configuration file, so the sample configuration works wherever the repository lies.
        /// </summary>
        public string PhysicalPath
        {
            get
            {
                // The real VirtualDirectory.PhysicalPath returns the attribute as stored, leaving
                // variables unexpanded and relative paths unresolved. This stub expands the
                // variables and resolves the path against the folder of the configuration file.
                string p = Environment.ExpandEnvironmentVariables((string)Element.Attribute("physicalPath") ?? "");
                return System.IO.Path.GetFullPath(System.IO.Path.Combine(Manager.BaseDirectory, p));
            }
        }
    }
}
