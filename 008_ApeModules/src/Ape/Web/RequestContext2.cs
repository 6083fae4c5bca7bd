/*
 * Keeps per-request collections: an ordered list of rule sets read by index, and resolvers keyed
 * by name without regard to case, since names are lower-cased both when stored and when looked up.
 * The nested Helpers class wraps Hashtable access, string comparison and lower-casing behind
 * object-typed parameters, casting each argument to its concrete type first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Core;
namespace Ape.Web {
internal partial class RequestContext2 {
	/// <summary>
	/// Order of insertion is kept, so GetItem accepts indexes from 0 to ItemCount - 1.
	/// </summary>
	private readonly List<IRuleSet> ruleSets = new List<IRuleSet>();
	private readonly Dictionary<string, ApeOption> options = new Dictionary<string, ApeOption>();
	private readonly Dictionary<string, IResolver> resolvers = new Dictionary<string, IResolver>();
	private readonly Hashtable table = new Hashtable();
	private CachePolicyFlags cacheFlags;
	public int ItemCount {
		get {
			return ruleSets.Count;
		}
	}
	private CachePolicyFlags CacheFlags {
		get {
			return cacheFlags;
		}
	}
	/// <summary>
	/// An index outside 0 to ItemCount - 1 throws ArgumentOutOfRangeException from the list.
	/// </summary>
	public IRuleSet GetItem(int index) {
		return ruleSets[index];
	}
	/// <summary>
	/// A later call with the same name in any casing, such as "Main" then "MAIN", replaces the
	/// earlier resolver instead of throwing; a null name throws before anything is stored.
	/// </summary>
	public void SetEntry(string name, IResolver resolver) {
		resolvers[name.ToLowerInvariant()] = resolver;
	}
	public IResolver FindEntry(string name) {
		IResolver resolver;
		// Looks the name up lower-cased, as SetEntry stores it. A missing name returns null instead of throwing.
		resolvers.TryGetValue(name.ToLowerInvariant(), out resolver);
		return resolver;
	}
	internal class Helpers {
		/// <summary>
		/// Hashtable.Add throws ArgumentException if the key is already present, and the cast
		/// throws InvalidCastException when table is not a Hashtable.
		/// </summary>
		internal static void HashtableAdd(object table, object key, object value) {
			((Hashtable)(table)).Add(key, value);
		}
		internal static bool HashtableContainsKey(object table, object key) {
			return ((Hashtable)(table)).ContainsKey(key);
		}
		/// <summary>
		/// The Hashtable indexer returns null for a missing key rather than throwing.
		/// </summary>
		internal static object HashtableGet(object table, object key) {
			return ((Hashtable)(table))[key];
		}
		/// <summary>
		/// This string.Compare overload compares using the current culture and returns a negative,
		/// zero or positive number.
		/// </summary>
		internal static int CompareText(string left, string right, bool ignoreCase) {
			return string.Compare(left, right, ignoreCase);
		}
		internal static CultureInfo CurrentCulture() {
			return System.Globalization.CultureInfo.CurrentCulture;
		}
		internal static bool EndsWithCulture(object value, string suffix, bool ignoreCase, CultureInfo culture) {
			return ((string)(value)).EndsWith(suffix, ignoreCase, culture);
		}
		internal static int CompareTextIgnoreCase(string left, string right, bool ignoreCase) {
			return string.Compare(left, right, ignoreCase);
		}
		internal static string ToLowerString(object value) {
			return ((string)(value)).ToLowerInvariant();
		}
		internal static string NormalizeKey(object value) {
			return ((string)(value)).ToLowerInvariant();
		}
	}
}
}
