/*
 * Keeps StringPair entries in insertion order in a private list. The indexer and Count pass
 * straight through to that list, so an out-of-range index throws as List does, and duplicate keys
 * are kept side by side.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ape.Web {
	internal class PairCollection : IEnumerable {
		public IEnumerator GetEnumerator() {
			return pairs.GetEnumerator();
		}
		public void AddPairItem(StringPair pair) {
			pairs.Add(pair);
		}
		public void AddPairValues(string key, string value) {
			pairs.Add(new StringPair(key, value));
		}
		public StringPair this[int index]
		{
			get { return pairs[index]; }
			set { pairs[index] = value; }
		}
		public int Count {
			get { return pairs.Count; }
		}
		readonly List<StringPair> pairs = new List<StringPair>();
	}
}
