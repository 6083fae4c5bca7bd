/*
 * Keeps two untyped ArrayList stores behind narrower APIs: one holds TokenStyle entries with
 * indexed, insert, remove and search operations, the other gathers chars and returns them as a
 * char array. Every member forwards straight to its own list field, so bounds, order and
 * duplicates follow ArrayList's rules.
 */
using System;
using System.Collections;

namespace App.Popup
{
	internal class ArrayListWrapper
	{
		private System.Collections.ArrayList items = new System.Collections.ArrayList();

		internal ArrayListWrapper()
		{
		}

		/// <summary>
		/// Elements are not type-checked here, so anything that is not a TokenStyle fails later
		/// when the indexer casts it.
		/// </summary>
		public void AddRange2(System.Collections.ICollection collection)
		{
            items.AddRange(collection);
		}

		public bool IsReadOnly
        {
            get { return items.IsReadOnly; }
        }

		public TokenStyle this[int index]
		{
			get
			{
				return (TokenStyle)items[index];
			}
			set
			{
				items[index] = value;
			}
		}

		public void RemoveAt2(int index)
		{
            items.RemoveAt(index);
		}

		public void Insert2(int index, TokenStyle item)
		{
            items.Insert(index, item);
		}

		public void Remove2(TokenStyle item)
		{
            // Only the first equal entry is removed; an absent item is ignored.
            items.Remove(item);
		}

		public bool Contains2(TokenStyle item)
		{
			return items.Contains(item);
		}

		public void Clear2()
		{
            items.Clear();
		}

		public int IndexOf2(TokenStyle item)
		{
			return items.IndexOf(item);
		}

		public int Add2(TokenStyle item)
		{
			// Returns the new entry's position, for example 0 when the list was empty.
			return items.Add(item);
		}

		public bool IsFixedSize
        {
            get { return items.IsFixedSize; }
        }

		public bool IsSynchronized
        {
            get { return items.IsSynchronized; }
        }

		public int Count
        {
            get { return items.Count; }
        }

		public void CopyTo2(System.Array array, int index)
		{
            items.CopyTo(array, index);
		}

		public object SyncRoot
        {
            get { return items.SyncRoot; }
        }

		public System.Collections.IEnumerator GetEnumerator2()
		{
            return items.GetEnumerator();
		}
	}

	/// <summary>
	/// The word separator characters of the code text box.
	/// </summary>
	internal class ArrayListWrapper2
	{
		private System.Collections.ArrayList items = new System.Collections.ArrayList();

		public int Add(char item)
		{
			return items.Add(item);
		}

		public char[] ToCharArray()
		{
			// Copies the boxed chars out in insertion order; an empty list yields an empty array.
			return (char[])items.ToArray(typeof(char));
		}
	}
}
