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
	internal abstract class WorkerBase
	{
	}
}
