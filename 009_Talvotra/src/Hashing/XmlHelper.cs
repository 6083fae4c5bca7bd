/*
 * Turns objects into XML strings and back with XmlSerializer. It also packs a string dictionary
 * into a serialized list of strings, which the non-generic DeserializeFromXml unpacks again.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace Hashing
{
    class XmlHelper
    {
        public static string SerializeToXml<T>(T o)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            using (StringWriter w = new StringWriter(sb))
            {
                ser.Serialize(w, o);
            }
            return sb.ToString();
        }

        public static T DeserializeFromXml<T>(string value)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));            
            using (StringReader r = new StringReader(value))
            {
                return (T)ser.Deserialize(r);
            }
        }

        /// <summary>
        /// Writes every key, then every value, into one list. Dictionary enumerates Keys and Values
        /// in matching order, so key i pairs with value i.
        /// </summary>
        public static string FlattenDictionary(Dictionary<string, string> value)
        {
            List<string> l = new List<string>();
            l.AddRange(value.Keys);
            l.AddRange(value.Values);
            return SerializeToXml<List<string>>(l);
        }

        public static Dictionary<string, string> DeserializeFromXml(string value)
        {
            List<string> l = DeserializeFromXml<List<string>>(value);
            // The first half of the list holds keys and the second half holds values: [a,b,1,2]
            // gives count 2 and pairs a→1, b→2. An odd trailing element is dropped, and a repeated
            // key makes Add throw.
            int count = l.Count / 2;
            Dictionary<string, string> d = new Dictionary<string, string>(count);
            for (int i = 0; i < count; i++)
            {
                d.Add(l[i], l[count + i]);
            }
            return d;
        }
    }
}
