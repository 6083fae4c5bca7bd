/*
 * Blocking state per client: block flag, last request time, and hit windows keyed by page path,
 * with "" for the site.
 */
using System;
using System.Collections.Generic;

namespace ApeModules
{
	internal sealed class ClientRecord
	{
		public bool Blocked;
		
		public DateTime LastSeen;
		
		public Dictionary<string, IntervalRecord> Pages = new Dictionary<string, IntervalRecord>();

		
		public ClientRecord(DateTime lastSeen)
		{
			LastSeen = lastSeen;
		}
	}
}
