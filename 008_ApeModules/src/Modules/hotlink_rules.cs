using Core;
using Http;

namespace Modules
{
	/// <summary>
	/// One HotlinkAllow or HotlinkDeny rule; the mask is compiled once when the rule is built.
	/// </summary>
	internal class HotlinkRule : IFreezeFilter
	{
		private readonly bool allow;
		private readonly IMatcher matcher;

		public HotlinkRule(bool allow, string mask)
		{
			this.allow = allow;
			matcher = MatcherFactory.buw(mask);
		}

		/// <summary>
		/// Sets result only on a match and returns true so the caller stops at the first matching
		/// rule; on no match result is left unchanged.
		/// </summary>
		public bool TryApply(IRequestContext context, ref bool result)
		{
			if (matcher.__n6165dd9a1c6d7d9033a056ca(context))
			{
				result = allow;
				return true;
			}
			return false;
		}

		public bool IsActive()
		{
			return true;
		}

		public string GetDescription()
		{
			return string.Format("{0} IP {1}", allow ? "HotlinkAllow" : "HotlinkDeny", matcher);
		}
	}

	internal partial class NoOpDirective : IFreezeHandler
	{
		public void Prepare(IRequestContext context)
		{
		}

		/// <summary>
		/// Never handles anything, so callers go on to the next handler.
		/// </summary>
		public bool Handle(IRequestContext context, int status, string name, string value, long flags)
		{
			return false;
		}
	}

	internal partial class RequestPathRewriter : IFreezeHandler
	{
		public RequestPathRewriter()
		{
		}
	}

	internal partial class QueryStringMatcher : IFreezeHandler
	{
		public void Prepare(IRequestContext context)
		{
		}

		public QueryStringMatcher()
		{
		}
	}
}
