// Stand-in for IIS's AppHostAdminLibrary: the configuration files' section declarations (<configSections>).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace AppHostAdminLibrary
{
    public interface IAppHostConfigManager
    {
        IAppHostConfigFile GetConfigFile(string bstrConfigPath);
    }

    public interface IAppHostConfigFile
    {
        string FilePath { get; }
        IAppHostSectionGroup RootSectionGroup { get; }
    }

    public interface IAppHostSectionGroup
    {
        string Name { get; }
        uint Count { get; }
        IAppHostSectionGroup this[object cSectionGroupIndex] { get; }
        IAppHostSectionDefinitionCollection Sections { get; }
        IAppHostSectionGroup AddSectionGroup(string bstrSectionGroupName);
    }

    public interface IAppHostSectionDefinitionCollection
    {
        uint Count { get; }
        IAppHostSectionDefinition this[object cIndex] { get; }
        IAppHostSectionDefinition AddSection(string bstrSectionName);
    }

    public interface IAppHostSectionDefinition
    {
        string Name { get; }
        string OverrideModeDefault { get; set; }
    }

    internal sealed class ConfigManager : IAppHostConfigManager
    {
        readonly Store store;
        internal ConfigManager(Store store) { this.store = store; }

        public IAppHostConfigFile GetConfigFile(string bstrConfigPath) { return new ConfigFileView(store.ConfigFileFor(bstrConfigPath)); }
    }

    internal sealed class ConfigFileView : IAppHostConfigFile
    {
        readonly ConfigFile file;
        internal ConfigFileView(ConfigFile file) { this.file = file; }

        public string FilePath { get { return file.Path; } }

        public IAppHostSectionGroup RootSectionGroup
        {
            get
            {
                XElement sections = file.Doc.Root.Element("configSections");
                if (sections == null)
                {
                    sections = new XElement("configSections");
                    file.Doc.Root.AddFirst(sections);
                    file.Dirty = true;
                }
                return new SectionGroup(file, sections);
            }
        }
    }

    /// <summary>A declaration (<sectionGroup> or <section>) in a configuration file.</summary>
    internal abstract class Declaration
    {
        protected readonly ConfigFile file;
        protected readonly XElement element;

        protected Declaration(ConfigFile file, XElement element)
        {
            this.file = file;
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("name") ?? ""; } }

        /// <summary>Adds a declaration of that kind and name to this one and marks the file to be saved.</summary>
        protected XElement Add(string kind, string name)
        {
            XElement e = new XElement(kind, new XAttribute("name", name));
            element.Add(e);
            file.Dirty = true;
            return e;
        }
    }

    internal sealed class SectionGroup : Declaration, IAppHostSectionGroup, IAppHostSectionDefinitionCollection
    {
        internal SectionGroup(ConfigFile file, XElement element) : base(file, element) { }

        uint IAppHostSectionGroup.Count { get { return (uint)element.Elements("sectionGroup").Count(); } }

        IAppHostSectionGroup IAppHostSectionGroup.this[object cSectionGroupIndex]
        {
            get { return new SectionGroup(file, Nth(element.Elements("sectionGroup"), cSectionGroupIndex)); }
        }

        public IAppHostSectionDefinitionCollection Sections { get { return this; } }

        public IAppHostSectionGroup AddSectionGroup(string bstrSectionGroupName)
        {
            return new SectionGroup(file, Add("sectionGroup", bstrSectionGroupName));
        }

        uint IAppHostSectionDefinitionCollection.Count { get { return (uint)element.Elements("section").Count(); } }

        IAppHostSectionDefinition IAppHostSectionDefinitionCollection.this[object cIndex]
        {
            get { return new SectionDefinition(file, Nth(element.Elements("section"), cIndex)); }
        }

        public IAppHostSectionDefinition AddSection(string bstrSectionName)
        {
            return new SectionDefinition(file, Add("section", bstrSectionName));
        }

        static XElement Nth(System.Collections.Generic.IEnumerable<XElement> elements, object index)
        {
            // Only numeric positions work in this stub; IIS's own collections also accept a
            // section group's or section's name, which throws FormatException here.
            return elements.ElementAt(Convert.ToInt32(index, CultureInfo.InvariantCulture));
        }
    }

    internal sealed class SectionDefinition : Declaration, IAppHostSectionDefinition
    {
        internal SectionDefinition(ConfigFile file, XElement element) : base(file, element) { }

        public string OverrideModeDefault
        {
            get { return (string)element.Attribute("overrideModeDefault"); }
            set
            {
                element.SetAttributeValue("overrideModeDefault", value);
                file.Dirty = true;
            }
        }
    }
}
