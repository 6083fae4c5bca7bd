using System;

namespace Balancer
{
	/// <summary>RewriteProxy flags.</summary>
	[Flags]
	internal enum ScanFlags
	{
		None = 0,
		FlagCr = 1,
		FlagH = 2,
		FlagA = 4,
	}

	/// <summary>Balancer member status flags (+D, +S, +E, +H, +I); the default state sets none of them.</summary>
	[Flags]
	internal enum MatchFlags
	{
		None = 0,
		Disabled = 1,
		Stopped = 2,
		InError = 4,
		HotStandby = 8,
		IgnoreErrors = 0x100,
	}

	/// <summary>lbmethod of a balancer.</summary>
	internal enum LogDetail
	{
		ByRequests,
		ByTraffic,
		ByLatency,
		Random,
	}

	internal enum Priority
	{
		Normal,
	}

	/// <summary>Obfuscated holder; its contents are not in the first commit.</summary>
	internal static class gj
	{
		public static void bkn(Core.IRequestContext context)
		{
		}

		internal class gk
		{
		}
	}
}

namespace Workers
{
	/// <summary>
	/// A worker's parameters and byte counters, as BalancerMember reads them.
	/// </summary>
	internal abstract class WorkerBase
	{
		protected int loadFactor = 1;
		protected Balancer.MatchFlags status;
		protected string route;
		protected string redirect;
		protected long sent;
		protected long received;
	}
}

namespace Balancer
{
	partial class BalancerMember
	{
		public BalancerMember(BalancerPool pool, string url)
		{
			this.pool = pool;
			this.name = url;
			this.status = DefaultState;
		}
	}

	internal partial class BalancerPool
	{
		// Not in the first commit: the member selection is written with the module.
		private BalancerMember cpm(Core.IRequestContext context) { throw new NotImplementedException(); }
		private BalancerMember cpm(string route, int limit) { throw new NotImplementedException(); }
		private BalancerMember cpl() { throw new NotImplementedException(); }
		private BalancerMember cpp() { throw new NotImplementedException(); }
		private BalancerMember fgh() { throw new NotImplementedException(); }
		private BalancerMember cpo() { throw new NotImplementedException(); }
	}

	partial class PassRule
	{
		// Not in the first commit: written with the module.
		private string Describe() { throw new NotImplementedException(); }
	}
}
