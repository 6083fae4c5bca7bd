/*
 * Turns a site dictionary into XML and back by wrapping its values in a list-holding class, which
 * is what gets serialized. Loading rebuilds the dictionary, keying each site by its own ID.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Talvotra.Ape.Common;
using Talvotra.Ape.Editor.IIS;

namespace KeyRegistration
{
    /// <summary>Site lists as XML, both ways (the same work as SerializatorHelper).</summary>
    internal static class SiteDictionaryFile
    {
        public static Dictionary<long, SiteInfo> LoadSites(string xml)
        {
            return ApeXmlSerializer.Deserialize<SitesDictionaryXmlSerializable>(xml).GetDictionary;
        }

        public static string SaveSites(Dictionary<long, SiteInfo> sites)
        {
            return ApeXmlSerializer.Serialize<SitesDictionaryXmlSerializable>(new SitesDictionaryXmlSerializable(sites));
        }
    }

    /// <summary>The site dictionary in a form XmlSerializer writes: a list of sites keyed by ID.</summary>
    public class SitesDictionaryXmlSerializable
    {
        [XmlArray("Sites")]
        public List<SiteInfo> Sites = new List<SiteInfo>();

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the object while
        /// deserializing.
        /// </summary>
        public SitesDictionaryXmlSerializable()
        {
        }

        public SitesDictionaryXmlSerializable(Dictionary<long, SiteInfo> sites)
        {
            // Only the values are kept, so on reload each key comes from site.ID, not from the
            // original key.
            Sites.AddRange(sites.Values);
        }

        [XmlIgnore]
        public Dictionary<long, SiteInfo> GetDictionary
        {
            get
            {
                Dictionary<long, SiteInfo> sites = new Dictionary<long, SiteInfo>();
                // Assigning through the indexer means duplicate IDs don't throw; with two sites of
                // ID 5, the later one in the list wins.
                foreach (SiteInfo site in Sites) sites[site.ID] = site;
                return sites;
            }
        }
    }
}
