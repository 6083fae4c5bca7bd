// Stand-in for IIS's Microsoft.Web.Administration: configuration sections and their definitions,
// read from the applicationHost.config file named by TALVOTRA_APPHOST_CONFIG.
using System;
using System.Collections.Generic;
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

    public sealed class SectionGroup : ConfigurationElement
    {
        internal SectionGroup(XElement element) : base(null, element) { }

        public SectionGroupCollection SectionGroups
        {
            get { return new SectionGroupCollection(Element.Elements("sectionGroup").Select(e => new SectionGroup(e))); }
        }

        public SectionDefinitionCollection Sections
        {
            get { return new SectionDefinitionCollection(Element.Elements("section").Select(e => new SectionDefinition(e))); }
        }
    }

    public sealed class SectionGroupCollection : ConfigurationElementCollectionBase<SectionGroup>
    {
        internal SectionGroupCollection(IEnumerable<SectionGroup> groups) : base(groups, "name", StringComparison.Ordinal) { }
    }

    public sealed class SectionDefinitionCollection : ConfigurationElementCollectionBase<SectionDefinition>
    {
        internal SectionDefinitionCollection(IEnumerable<SectionDefinition> sections) : base(sections, "name", StringComparison.Ordinal) { }
    }

    public sealed class SectionDefinition : ConfigurationElement
    {
        internal SectionDefinition(XElement element) : base(null, element) { }

        public string Name { get { return (string)Element.Attribute("name"); } }

        public bool RequirePermission
        {
            get { return (bool?)Element.Attribute("requirePermission") ?? true; }
            set { Element.SetAttributeValue("requirePermission", value ? "true" : "false"); }
        }
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(null, element) { }

        public object this[string attributeName] { get { return GetAttributeValue(attributeName); } }

        /// <summary>
        /// This stub always returns the attribute's raw string, or null when the attribute is
        /// missing. The real ConfigurationSection converts the value to the type the schema
        /// declares for it.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            return (string)Element.Attribute(attributeName);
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
            // Only the attributes of the web.config at the application root are laid over the
            // server section here. The real class applies the whole configuration hierarchy for
            // the request's path, including child elements and collections.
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
