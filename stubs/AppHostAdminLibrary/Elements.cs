// Stand-in for IIS's AppHostAdminLibrary: configuration elements, their collections and properties.
// A section read at a path merges the files down to it (attributes override; collection entries are
// added, and taken away by <remove> and <clear>). A duplicate <add name="..."> is an error naming its line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AppHostAdminLibrary
{
    public interface IAppHostElement
    {
        string Name { get; }
        IAppHostElementCollection Collection { get; }
        IAppHostPropertyCollection Properties { get; }
        IAppHostProperty GetPropertyByName(string bstrPropertyName);
        IAppHostElement GetElementByName(string bstrSubName);
    }

    public interface IAppHostElementCollection
    {
        uint Count { get; }
        IAppHostElement this[object cIndex] { get; }
        IAppHostElement CreateNewElement(string bstrElementName = "");
        void AddElement(IAppHostElement pElement, int cPosition = -1);
        void DeleteElement(object cIndex);
    }

    public interface IAppHostPropertyCollection
    {
        IAppHostProperty this[object cIndex] { get; }
    }

    public interface IAppHostProperty
    {
        object Value { get; set; }
    }

    internal class Element : IAppHostElement
    {
        internal readonly Store Store;
        internal XElement Source;
        internal ConfigFile File;     // null while the element is new and not yet added
        readonly Section owner;       // the section this is an entry of, or null

        internal Element(Store store, XElement source, ConfigFile file, Section owner)
        {
            Store = store;
            Source = source;
            File = file;
            this.owner = owner;
        }

        public virtual string Name { get { return Source.Name.LocalName; } }

        public virtual IAppHostElementCollection Collection
        {
            get
            {
                List<Element> items = Source.Elements().Where(e => Store.IsItem(e.Name.LocalName)).Select(e => new Element(Store, e, File, null)).ToList();
                return new Items(this, items, null);
            }
        }

        public IAppHostPropertyCollection Properties { get { return new Properties(this); } }

        public IAppHostProperty GetPropertyByName(string bstrPropertyName) { return new Property(this, bstrPropertyName); }

        public virtual IAppHostElement GetElementByName(string bstrSubName)
        {
            XElement e = Source.Element(bstrSubName);
            return e == null ? new Element(Store, new XElement(bstrSubName), null, null) : new Element(Store, e, File, null);
        }

        internal virtual string Get(string name)
        {
            string v = (string)Source.Attribute(name);
            return name == "physicalPath" ? Store.ResolvePhysicalPath(v) : v;
        }

        internal virtual void Set(string name, object value)
        {
            // An entry inherited from a parent file is taken over by the written file: removed there and added again.
            if (owner != null && File != null && File != owner.Target)
                owner.TakeOver(this);
            Source.SetAttributeValue(name, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
            if (File != null)
                File.Dirty = true;
        }

        /// <summary>The element and file new entries of this element's collection go to.</summary>
        internal virtual XElement Container(out ConfigFile file)
        {
            file = File;
            return Source;
        }
    }

    internal sealed class Section : Element
    {
        readonly string sectionName;
        internal readonly ConfigFile Target;
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        readonly Dictionary<string, Element> children = new Dictionary<string, Element>();
        readonly List<Element> items = new List<Element>();

        internal Section(Store store, string sectionName, ConfigFile target)
            : base(store, new XElement(sectionName.Split('/').Last()), null, null)
        {
            this.sectionName = sectionName;
            Target = target;
        }

        internal void Merge(ConfigFile cf)
        {
            XElement section = Store.Find(cf.Doc.Root, sectionName, false);
            if (section == null)
                return;
            foreach (XAttribute a in section.Attributes())
                attributes[a.Name.LocalName] = a.Value;
            foreach (XElement child in section.Elements())
            {
                string n = child.Name.LocalName;
                if (n == "clear")
                    items.Clear();
                else if (n == "remove" && child.FirstAttribute != null)
                    items.RemoveAll(i => (string)i.Source.Attribute(child.FirstAttribute.Name) == child.FirstAttribute.Value);
                else if (Store.IsItem(n))
                {
                    string key = (string)child.Attribute("name");
                    if (n == "add" && key != null && items.Any(i => i.Name == "add" && (string)i.Source.Attribute("name") == key))
                        throw Store.Error(cf.Path, ((IXmlLineInfo)child).LineNumber,
                            string.Format("Cannot add duplicate collection entry of type 'add' with unique key attribute 'name' set to '{0}'", key), 0x800700B7);
                    items.Add(new Element(Store, child, cf, this));
                }
                else
                    children[n] = new Element(Store, child, cf, null);
            }
        }

        /// <summary>This section in the written file, made when missing.</summary>
        internal XElement Local()
        {
            if (Target == null)
                throw new InvalidOperationException("The configuration is read-only: use AppHostWritableAdminManager.");
            Target.Dirty = true;
            return Store.Find(Target.Doc.Root, sectionName, true);
        }

        internal void TakeOver(Element entry)
        {
            XElement local = Local();
            local.Add(RemoveFor(entry.Source));
            XElement copy = new XElement(entry.Source);
            local.Add(copy);
            entry.Source = copy;
            entry.File = Target;
        }

        internal static XElement RemoveFor(XElement entry)
        {
            return new XElement("remove", entry.Attribute("name") ?? entry.FirstAttribute);
        }

        public override IAppHostElementCollection Collection { get { return new Items(this, items, this); } }

        public override IAppHostElement GetElementByName(string bstrSubName)
        {
            Element e;
            return children.TryGetValue(bstrSubName, out e) ? e : base.GetElementByName(bstrSubName);
        }

        internal override string Get(string name)
        {
            string v;
            return attributes.TryGetValue(name, out v) ? v : null;
        }

        internal override void Set(string name, object value)
        {
            string v = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            Local().SetAttributeValue(name, v);
            if (v == null) attributes.Remove(name); else attributes[name] = v;
        }

        internal override XElement Container(out ConfigFile file)
        {
            XElement local = Local();
            file = Target;
            return local;
        }
    }

    internal sealed class Items : IAppHostElementCollection
    {
        readonly Element parent;
        readonly List<Element> list;
        readonly Section section;

        internal Items(Element parent, List<Element> list, Section section)
        {
            this.parent = parent;
            this.list = list;
            this.section = section;
        }

        public uint Count { get { return (uint)list.Count; } }

        public IAppHostElement this[object cIndex] { get { return list[Convert.ToInt32(cIndex)]; } }

        public IAppHostElement CreateNewElement(string bstrElementName = "")
        {
            return new Element(parent.Store, new XElement(bstrElementName), null, section);
        }

        public void AddElement(IAppHostElement pElement, int cPosition = -1)
        {
            Element e = (Element)pElement;
            ConfigFile file;
            parent.Container(out file).Add(e.Source);
            e.File = file;
            if (file != null) file.Dirty = true;
            list.Insert(cPosition < 0 || cPosition > list.Count ? list.Count : cPosition, e);
        }

        public void DeleteElement(object cIndex)
        {
            int index = Convert.ToInt32(cIndex);
            Element e = list[index];
            list.RemoveAt(index);
            if (section != null && e.File != section.Target)
                section.Local().Add(Section.RemoveFor(e.Source));
            else
            {
                e.Source.Remove();
                if (e.File != null) e.File.Dirty = true;
            }
        }
    }

    internal sealed class Properties : IAppHostPropertyCollection
    {
        readonly Element owner;
        internal Properties(Element owner) { this.owner = owner; }

        public IAppHostProperty this[object cIndex] { get { return new Property(owner, Convert.ToString(cIndex, CultureInfo.InvariantCulture)); } }
    }

    internal sealed class Property : IAppHostProperty
    {
        readonly Element owner;
        readonly string name;

        internal Property(Element owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        public object Value
        {
            // Values are always strings or null in this stub, read straight from the XML
            // attribute. The real AppHostAdminLibrary property returns a value typed by the
            // section's schema, such as a boolean or an integer.
            get { return owner.Get(name); }
            set { owner.Set(name, value); }
        }
    }
}
