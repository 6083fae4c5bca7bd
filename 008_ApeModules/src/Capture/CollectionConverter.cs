/*
 * Copies cookie collections and name-value collections into generic lists and dictionaries,
 * keeping the collection order.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Capture
{
	/// <summary>
	/// Converts web collections into generic lists and dictionaries.
	/// </summary>
	internal class CollectionConverter
	{
		internal static List<HttpCookie> ToCookieList(HttpCookieCollection cookies)
		{
			List<HttpCookie> result = new List<HttpCookie>();
			for (int i = 0; i < cookies.Count; i++)
			{
				HttpCookie cookie = cookies[i];
				result.Add(cookie);
			}
			return result;
		}

		internal static Dictionary<string, string> ToDictionary(NameValueCollection values)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			// NameValueCollection.Keys yields each name once, and values[key] joins that name's
			// multiple values with commas, so Add sees no repeated keys.
			foreach (string key in values.Keys)
				result.Add(key, values[key]);
			return result;
		}
	}
}
