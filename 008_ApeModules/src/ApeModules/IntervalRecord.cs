using System;

namespace ApeModules
{
	/// <summary>
	/// Count is the number of hits since WindowStart for one page.
	/// </summary>
	internal sealed class IntervalRecord
	{
		public DateTime WindowStart;
		
		public long Count;
	}
}
