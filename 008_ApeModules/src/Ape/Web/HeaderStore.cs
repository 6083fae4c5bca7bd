/*
 * Presents a NameValueCollection of headers as a variable store, with case-insensitive lookup
 * through an index from lowercase name to stored spelling. Only names set through TrySet enter the
 * index, so TryGet, Has and Remove do not see headers already in the collection. A
 * SecurityException from writing or removing a header is swallowed, and the index is still
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using ApeModules;
using Core;

namespace Ape.Web
{
	internal class HeaderStore: LoggerBase, IVariableStore
	{
		private readonly NameValueCollection headers;
		
		private Dictionary<string, string> headerIndex;

		public HeaderStore(NameValueCollection collection)
		{
			headers = collection;
		}
		
		public bool TrySet(string name, object value)
		{
			string normalized = DirectiveSetting.Normalize(name);
			string text = (value ?? "").ToString();
			try
			{
				string key;
				// The first spelling set wins: after "X-Foo" is set, setting "x-foo" writes to the
				// "X-Foo" entry.
				if (!TryResolve(normalized, out key))
				{
					HeaderIndex.Add(normalized.ToLowerInvariant(), normalized);
					key = normalized;
				}
				try
				{
					headers[key] = text;
				}
				catch (SecurityException)
				{
				}
			}
			catch (Exception)
			{
				// Any other failure, such as one from normalizing the name, is reported as false
				// rather than thrown.
				return false;
			}
			return true;
		}
		
		public bool TryGet(string name, out string value)
		{
			value = "";
			string key;
			if (TryResolve(name, out key))
			{
				value = headers[key];
				return true;
			}
			return false;
		}
		
		public bool Has(string name)
		{
			string key;
			return TryResolve(name, out key);
		}
		
		public bool Remove(string name)
		{
			string key;
			if (TryResolve(name, out key))
			{
				try
				{
					headers.Remove(key);
				}
				catch (SecurityException)
				{
				}
				HeaderIndex.Remove(name.ToLowerInvariant());
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Created on first use so that an unused store allocates no dictionary.
		/// </summary>
		public Dictionary<string, string> HeaderIndex { get
		{
			if (headerIndex == null)
			{
				headerIndex = new Dictionary<string, string>();
			}
			return headerIndex;
		}
		 }

		private bool TryResolve(string name, out string key)
		{
			key = "";
			string lookup = name.ToLowerInvariant();
			if (HeaderIndex.ContainsKey(lookup))
			{
				key = HeaderIndex[lookup];
				return true;
			}
			return false;
		}
	}
}
