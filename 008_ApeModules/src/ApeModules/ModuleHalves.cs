using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Core;
using Http;

// Members the first commit calls but does not hold, in classes whose other half is missing.
namespace ApeModules
{
	internal sealed partial class HeaderRule
	{
		// Not in the first commit: written with the module.
		private HeaderAction CreateAction(HandlerMode mode) { throw new NotImplementedException(); }
	}

	internal sealed partial class EchoHeaderAction
	{
		// Not in the first commit: written with the module.
		protected override void ApplyToHeaders(string value, string substitution, IRequestContext context, System.Collections.Specialized.NameValueCollection headers) { throw new NotImplementedException(); }
	}

	internal partial class RewriteHandler
	{
		// Not in the first commit: written with the module.
		protected override void Finish() { throw new NotImplementedException(); }
	}

	internal partial class RewriteRule
	{
		/// <summary>
		/// The rule's RewriteCond lines.
		/// </summary>
		protected string ConditionsToConfigString()
		{
			var builder = new System.Text.StringBuilder();
			foreach (RewriteCond condition in Conditions)
			{
				builder.AppendLine(condition.ToConfigString());
			}
			return builder.ToString();
		}
	}

	// Obfuscated holders the first commit does not carry: blank placeholders.
	internal static class ђ
	{
		internal static string hxj(RewriteRule rule) { return ""; }
	}

	internal static class RewriteMessages
	{
		internal static readonly string blq = "";
	}

	/// <summary>
	/// RewriteMap int:slug and dbd: maps; not in the first commit.
	/// </summary>
	internal sealed class SlugMap : IPathResolver
	{
		public static readonly SlugMap Instance = new SlugMap();
		// Not in the first commit: written with the rewrite engine.
		public string RewritePath(IRequestContext context, string path) { throw new NotImplementedException(); }
	}

	internal sealed class DbdMap : IPathResolver
	{
		public DbdMap(string source, bool ignoreCase) { }
		// Not in the first commit: written with the rewrite engine.
		public string RewritePath(IRequestContext context, string path) { throw new NotImplementedException(); }
	}

	internal static partial class HeaderValueFormatter
	{
		/// <summary>
		/// mod_headers %t: "t=" and the time the request was received, in microseconds since the epoch.
		/// </summary>
		public static string FormatTimestamp(IRequestContext context, RequestLevel level)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return "t=" + ((HttpContext.Current.Timestamp.ToUniversalTime() - epoch).Ticks / 10).ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Units of CookieExpires ("2 weeks 3 days").
	/// </summary>
	internal static class TimeUnits
	{
		public static double ParseNumber(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		public static double ToSeconds(string measure, double number)
		{
			switch (measure.ToLowerInvariant().TrimEnd('s'))
			{
				case "year": return number * 365 * 24 * 3600;
				case "month": return number * 30 * 24 * 3600;
				case "week": return number * 7 * 24 * 3600;
				case "day": return number * 24 * 3600;
				case "hour": return number * 3600;
				case "minute": return number * 60;
				case "second": return number;
				default: throw new App.Errors.ArgumentFormatException(measure);
			}
		}
	}

	/// <summary>
	/// The rewrite engine's helpers (log, proxy start, substitution); not in the first commit.
	/// </summary>
	internal static class RewriteFlagResolver
	{
		// Not in the first commit: the rewrite engine writes these.
		public static string blj(IRequestContext context, string text, GroupList ruleGroups, GroupList condGroups, List<RewriteMap> maps) { throw new NotImplementedException(); }
		public static void blj(IRequestContext context, int level, string format, object[] args) { throw new NotImplementedException(); }
		public static int blj(IRequestContext context, Balancer.ScanFlags flags, string url) { throw new NotImplementedException(); }
		public static int ProcessProxy(IRequestContext context, Balancer.ScanFlags flags, string url) { throw new NotImplementedException(); }
	}

	partial class BrowserMatchRule
	{
		// Not in the first commit: written with the module.
		public IConditionSet ParseDirective() { throw new NotImplementedException(); }
	}
}

namespace ApeCache
{
	internal partial class CacheModule
	{
		// Not in the first commit: written with the module.
		void Initialize() { throw new NotImplementedException(); }
	}

	/// <summary>
	/// cache_module's configuration in a context; not in the first commit.
	/// </summary>
	internal class CacheConfig : IPolicy
	{
		// Not in the first commit: written with the module.
		public void Attach(IPolicy parent) { throw new NotImplementedException(); }
		public Verdict Evaluate(IRequestContext context) { throw new NotImplementedException(); }
		public string Describe(bool html) { throw new NotImplementedException(); }
	}
}

namespace Balancer
{
	internal partial class ProxyConfig
	{
		public void SetProxyPass(string value) { SetProxyPass(value, false); }
	}
}
