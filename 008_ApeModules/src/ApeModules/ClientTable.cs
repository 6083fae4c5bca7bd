/*
 * Process-wide table of client records keyed by numeric address, guarded by a single lock.
 * SetCapacity empties the table when the new size is below the number of records held.
 */
using System;
using System.Collections.Generic;

namespace ApeModules
{
	internal static class ClientTable
	{
		private static int capacity;
		
		private static Dictionary<long, ClientRecord> records = new Dictionary<long, ClientRecord>();
		
		private static readonly object syncRoot = new object();

		
		internal static void SetCapacity(int size)
		{
			lock (syncRoot)
			{
				if (size < records.Count)
				{
					records.Clear();
				}
				capacity = size;
			}
		}
		
		internal static bool TryGetRecord(long key, out ClientRecord record)
		{
			bool found;
			// The lock covers only the lookup; callers lock the returned record themselves while
			// changing it.
			lock (syncRoot)
			{
				found = records.TryGetValue(key, out record);
			}
			return found;
		}
		
		internal static void StoreRecord(long key, ClientRecord record)
		{
			lock (syncRoot)
			{
				records[key] = record;
			}
		}
	}
}
