// Stand-in for IIS's Microsoft.Web.Administration: configuration sections and their definitions,
// read from the applicationHost.config file named by TALVOTRA_APPHOST_CONFIG.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        readonly XElement root;
        internal Configuration(XElement root) { this.root = root; }

        public SectionGroup RootSectionGroup
        {
            get
            {
                XElement sections = root.Element("configSections");
                if (sections == null)
                {
                    sections = new XElement("configSections");
                    root.AddFirst(sections);
                }
                return new SectionGroup(sections);
            }
        }
    }

    public sealed class SectionGroup
    {
        readonly XElement element;
        internal SectionGroup(XElement element) { this.element = element; }

        public SectionGroupCollection SectionGroups { get { return new SectionGroupCollection(element); } }
        public SectionDefinitionCollection Sections { get { return new SectionDefinitionCollection(element); } }
    }

    public sealed class SectionGroupCollection
    {
        readonly XElement element;
        internal SectionGroupCollection(XElement element) { this.element = element; }

        public SectionGroup this[string name]
        {
            get
            {
                XElement e = element.Elements("sectionGroup").FirstOrDefault(g => (string)g.Attribute("name") == name);
                return e == null ? null : new SectionGroup(e);
            }
        }
    }

    public sealed class SectionDefinitionCollection
    {
        readonly XElement element;
        internal SectionDefinitionCollection(XElement element) { this.element = element; }

        public SectionDefinition this[string name]
        {
            get
            {
                XElement e = element.Elements("section").FirstOrDefault(s => (string)s.Attribute("name") == name);
                return e == null ? null : new SectionDefinition(e);
            }
        }
    }

    public sealed class SectionDefinition
    {
        readonly XElement element;
        internal SectionDefinition(XElement element) { this.element = element; }

        public string Name { get { return (string)element.Attribute("name"); } }

        public bool RequirePermission
        {
            get { return (bool?)element.Attribute("requirePermission") ?? true; }
            set { element.SetAttributeValue("requirePermission", value ? "true" : "false"); }
        }
    }

    public sealed class ConfigurationSection
    {
        readonly XElement element;
        internal ConfigurationSection(XElement element) { this.element = element; }

        public object this[string attributeName] { get { return GetAttributeValue(attributeName); } }

        public object GetAttributeValue(string attributeName)
        {
            return (string)element.Attribute(attributeName);
        }
    }

    /// <summary>Reads a section such as "system.webServer/TalvotraApe" for the server or a request.</summary>
    public static class WebConfigurationManager
    {
        public static ConfigurationSection GetSection(string sectionPath)
        {
            return GetSection(null, sectionPath);
        }

        /// <summary>
        /// The section of applicationHost.config; for a request, attributes set in the application's
        /// web.config override it. A missing configuration throws FileNotFoundException.
        /// </summary>
        public static ConfigurationSection GetSection(HttpContext context, string sectionPath)
        {
            XElement section = Find(XDocument.Load(ServerManager.ConfigPath()).Root, sectionPath) ?? new XElement("section");
            string appRoot = context == null ? null : context.Request.PhysicalApplicationPath;
            if (appRoot != null && File.Exists(Path.Combine(appRoot, "web.config")))
            {
                XElement local = Find(XDocument.Load(Path.Combine(appRoot, "web.config")).Root, sectionPath);
                if (local != null)
                    foreach (XAttribute a in local.Attributes())
                        section.SetAttributeValue(a.Name, a.Value);
            }
            return new ConfigurationSection(section);
        }

        static XElement Find(XElement root, string sectionPath)
        {
            XElement e = root;
            foreach (string part in sectionPath.Split('/'))
                if (e != null)
                    e = e.Element(part);
            return e;
        }
    }
}
