/*
 * Converts objects to and from XML text with XmlSerializer, and stores a string dictionary as a
 * single list of strings. The dictionary form writes all keys first and then all values. Reading
 * splits the list in half and pairs the two halves by index.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Talvotra.Ape.Common
{
	class ApeXmlSerializer
	{
		static public string Serialize<T>(T obj)
		{
			XmlSerializer mySerializer = new XmlSerializer(typeof (T));
			StringBuilder mySB = new StringBuilder();
			using (StringWriter myWriter = new StringWriter(mySB))
			{
				mySerializer.Serialize(myWriter, obj);
			}
			return mySB.ToString();
		}

		static public T Deserialize<T>(string xml)
		{
			XmlSerializer mySerializer = new XmlSerializer(typeof (T));
			using (StringReader myReader = new StringReader(xml))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// Prohibit makes the reader throw when it meets a DOCTYPE, and the null resolver
				// keeps it from loading external resources.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader xmlReader = XmlReader.Create(myReader, settings))
				{
					return (T)mySerializer.Deserialize(xmlReader);
				}
			}
		}

		static public string SerializeStringDictionary(Dictionary<string, string> dict)
		{
			List<string> list = new List<string>();
			list.AddRange(dict.Keys);
			// A Dictionary lists Keys and Values in matching order, so the key at index n and the
			// value at index keys.Count + n belong together.
			list.AddRange(dict.Values);
			return Serialize<List<string>>(list);
		}

		static public Dictionary<string, string> DeserializeStringDictionary(string xml)
		{
			List<string> list = Deserialize<List<string>>(xml);
			// With an odd count the last string is dropped. For example, 5 items give itemCount 2,
			// and the pairs are (0,2) and (1,3).
			int itemCount = list.Count / 2;
			Dictionary<string, string> dict = new Dictionary<string, string>(itemCount);
			for(int n = 0; n < itemCount; n++)
			{
				dict.Add(list[n], list[itemCount + n]);
			}
			return dict;
		}
	}
}
