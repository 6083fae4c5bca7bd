/*
 * Groups request snapshots under a string key. AddSnapshot appends to the key's list and creates
 * it on first use, and TakeSnapshots hands over the whole list and leaves an empty one in its
 * place.
 */
using System.Collections.Generic;
using System.Web;

namespace Capture
{
	/// <summary>
	/// Retains extended data about the request
	/// </summary>
	internal class SnapshotQueue
	{
		public void AddSnapshot(string xref, RequestSnapshot li)
		{
			List<RequestSnapshot> s;
			if (!References.TryGetValue(xref, out s))
			{
				s = new List<RequestSnapshot>();
				References[xref] = s;
			}
			s.Add(li);
		}

		public List<RequestSnapshot> TakeSnapshots(string xref)
		{
			List<RequestSnapshot> lli;
			// A key that was never added returns null, while a key already taken returns an empty
			// list.
			if (!References.TryGetValue(xref, out lli))
				return null;
			List<RequestSnapshot> result = lli;
			References[xref] = new List<RequestSnapshot>();
			return result;
		}

		private readonly Dictionary<string, List<RequestSnapshot>> References = new Dictionary<string, List<RequestSnapshot>>();
	}
}
