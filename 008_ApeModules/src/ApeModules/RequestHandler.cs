using System.Collections.Generic;
using Core;
using Http;

namespace ApeModules
{
	internal sealed class RequestHandler: LoggerBase, IPolicy
	{
		// Not in the first commit: written with the module.
		public void Attach(Core.IPolicy parent) { throw new System.NotImplementedException(); }
		public string Describe(bool html) { throw new System.NotImplementedException(); }
		public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
		/// <summary>
		/// Matches the initial value passed to bufferLimit below.
		/// </summary>
		private const int DefaultBufferLimit = 1024;
		private readonly List<IPatternMatcher> events = new List<IPatternMatcher>();
		
		/// <summary>
		/// Each statistic sits in a box that tracks whether it was ever set, which HasAllStatistics
		/// checks.
		/// </summary>
		private readonly LongBox hitCount = new LongBox();
		
		private readonly LongBox byteCount = new LongBox();
		
		private readonly DoubleBox meanRate = new DoubleBox();
		
		private readonly DoubleBox peakRate = new DoubleBox();
		
		private readonly DoubleBox rollingRate = new DoubleBox();
		
		private readonly IntBox bufferLimit = new IntBox(1024);
		
		/// <summary>
		/// A new handler starts disabled until Enabled is set.
		/// </summary>
		private readonly BoolBox enabled = new BoolBox(false);
		
		/// <summary>
		/// Label starts as an empty string rather than null.
		/// </summary>
		private readonly StringBox label = new StringBox(string.Empty);

		
		public List<IPatternMatcher> Events { get
		{
			return events;
		} }
		
		public long HitCount { get
		{
			return hitCount.Value;
		}
		 set
		{
			hitCount.Value = value;
		}
		 }
		
		public long ByteCount { get
		{
			return byteCount.Value;
		}
		 set
		{
			byteCount.Value = value;
		}
		 }
		
		public double MeanRate { get
		{
			return meanRate.Value;
		}
		 set
		{
			meanRate.Value = value;
		}
		 }
		
		public double PeakRate { get
		{
			return peakRate.Value;
		}
		 set
		{
			peakRate.Value = value;
		}
		 }
		
		public double RollingRate { get
		{
			return rollingRate.Value;
		}
		 set
		{
			rollingRate.Value = value;
		}
		 }
		
		public bool Enabled { get
		{
			return enabled.Value;
		}
		 set
		{
			enabled.Value = value;
		}
		 }
		
		public int BufferLimit { get
		{
			return bufferLimit.Value;
		}
		 set
		{
			bufferLimit.Value = value;
		}
		 }
		
		public string Label { get
		{
			return label.Value;
		}
		 set
		{
			label.Value = value;
		}
		 }
		
		public override string ToString() => EvasiveModule.DefaultModuleName;

        /// <summary>
        /// True only once all five rate and count statistics have been assigned at least once;
        /// BufferLimit, Enabled and Label are not counted.
        /// </summary>
        private bool HasAllStatistics()
		{
			return rollingRate.IsSet && byteCount.IsSet && peakRate.IsSet
				&& hitCount.IsSet && meanRate.IsSet;
		}
	}
}
