using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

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

	/// <summary>Obfuscated holder: blank placeholders (bkn does nothing, gk is empty).</summary>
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

		int retry = 60;
		int lbStatus;

		public string Route
		{
			get { return route; }
			set { route = value; }
		}

		public string Redirect
		{
			get { return redirect; }
			set { redirect = value; }
		}

		public MatchFlags State
		{
			get { return status; }
		}

		/// <summary>
		/// Takes the parameters of a BalancerMember line.
		/// </summary>
		public void Apply(BalancerSettings.BalancerMember settings)
		{
			loadFactor = settings.LoadFactor;
			route = settings.Route;
			redirect = settings.Redirect;
			retry = settings.Retry;
			if (settings.StatusFlags != MatchFlags.None) Status = settings.StatusFlags;
		}

		/// <summary>
		/// Not disabled, stopped or in error; an error ends after the retry period.
		/// </summary>
		public bool IsUsable
		{
			get
			{
				if ((status & MatchFlags.InError) != 0 && (status & MatchFlags.IgnoreErrors) == 0 && DateTime.Now - statusChanged >= TimeSpan.FromSeconds(retry))
					Status = status & ~MatchFlags.InError;
				return (status & (MatchFlags.Disabled | MatchFlags.Stopped)) == 0 && ((status & MatchFlags.InError) == 0 || (status & MatchFlags.IgnoreErrors) != 0);
			}
		}

		public bool IsStandby
		{
			get { return (status & MatchFlags.HotStandby) != 0; }
		}

		public void MarkError()
		{
			failCount++;
			Status = status | MatchFlags.InError;
		}

		public void AddResponseTime(int milliseconds)
		{
			if (workerStats != null) workerStats.Update(milliseconds);
		}

		/// <summary>
		/// byrequests: every usable member gains its load factor, the one with most is chosen and
		/// gives back the sum.
		/// </summary>
		internal static BalancerMember Elect(List<BalancerMember> members)
		{
			BalancerMember best = null;
			int total = 0;
			foreach (BalancerMember member in members)
			{
				member.lbStatus += member.loadFactor;
				total += member.loadFactor;
				if (best == null || member.lbStatus > best.lbStatus) best = member;
			}
			if (best != null) best.lbStatus -= total;
			return best;
		}
	}

	internal partial class BalancerPool
	{
		static readonly Random random = new Random();

		/// <summary>
		/// The usable members; the hot standbys when no other is usable.
		/// </summary>
		private List<BalancerMember> Usable()
		{
			List<BalancerMember> usable = new List<BalancerMember>(), standby = new List<BalancerMember>();
			foreach (BalancerMember member in members)
				if (member.IsUsable) (member.IsStandby ? standby : usable).Add(member);
			return usable.Count > 0 ? usable : standby;
		}

		/// <summary>
		/// stickysession: the member whose route ends the session cookie or parameter (routeregex
		/// picks it when given).
		/// </summary>
		private BalancerMember FindStickyMember(Core.IRequestContext context)
		{
			if (string.IsNullOrEmpty(stickySessionId) || context == null) return null;
			System.Web.HttpCookie cookie = context.Request.Cookies[stickySessionId];
			string value = cookie != null ? cookie.Value : context.Request.QueryString[stickySessionId];
			if (string.IsNullOrEmpty(value)) return null;
			string route;
			if (routeRegex != null)
			{
				Match match = routeRegex.Match(value);
				if (!match.Success) return null;
				route = match.Groups[match.Groups.Count > 1 ? 1 : 0].Value;
			}
			else route = value.Substring(value.LastIndexOf('.') + 1);
			return FindMember(route);
		}

		/// <summary>
		/// The usable member with the route, among the first members up to the limit.
		/// </summary>
		private BalancerMember FindMember(string route, int limit)
		{
			lock (random)
			{
				List<BalancerMember> usable = Usable();
				for (int i = 0; i < usable.Count && i < limit; i++)
					if (usable[i].Route == route) return usable[i];
			}
			return null;
		}

		/// <summary>
		/// byresponsetime: the lowest average response time per load factor.
		/// </summary>
		private BalancerMember SelectByResponseTime()
		{
			BalancerMember best = null;
			lock (random)
				foreach (BalancerMember member in Usable())
					if (best == null || Latency(member) < Latency(best)) best = member;
			return best;
		}

		private static double Latency(BalancerMember member)
		{
			return (double)(member.HasWorkerStats ? member.WorkerStatus : ExponentialMovingAverage.DefaultValue) / member.LoadFactor;
		}

		/// <summary>
		/// bytraffic: the fewest bytes sent and received per load factor.
		/// </summary>
		private BalancerMember SelectByTraffic()
		{
			BalancerMember best = null;
			lock (random)
				foreach (BalancerMember member in Usable())
					if (best == null || (double)(member.GetSent() + member.GetReceived()) / member.LoadFactor < (double)(best.GetSent() + best.GetReceived()) / best.LoadFactor) best = member;
			return best;
		}

		/// <summary>
		/// random, weighted by load factor.
		/// </summary>
		private BalancerMember SelectRandomly()
		{
			lock (random)
			{
				List<BalancerMember> usable = Usable();
				int total = 0;
				foreach (BalancerMember member in usable) total += member.LoadFactor;
				int pick;
				lock (random) pick = random.Next(total);
				foreach (BalancerMember member in usable)
				{
					pick -= member.LoadFactor;
					if (pick < 0) return member;
				}
			}
			return null;
		}

		/// <summary>
		/// byrequests.
		/// </summary>
		private BalancerMember SelectByRequests()
		{
			lock (random) return BalancerMember.Elect(Usable());
		}
	}

	partial class PassRule
	{
		private string Describe()
		{
			return (Pattern != null ? "ProxyPassMatch " : "ProxyPass ") + string.Join(" ", values.ToArray());
		}
	}
}
