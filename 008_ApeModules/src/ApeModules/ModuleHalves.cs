using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Core;
using Http;

// The other halves of partial classes: members the code calls that the classes' own files lack.
namespace ApeModules
{
	internal sealed partial class HeaderRule
	{
		/// <summary>
		/// [onsuccess|always] action header [value] [replacement] [env=[!]variable]; a request
		/// action runs at the start of the request.
		/// </summary>
		private HeaderAction CreateAction(HandlerMode mode)
		{
			int i = 0;
			MatchScope scope = ParseMatchScope(arguments[i]);
			if (scope != MatchScope.None) i++;
			HeaderAction action = CreateAction(arguments[i++]);
			action.Mode2 = mode;
			if (scope != MatchScope.None) action.Condition = scope;
			if (mode == HandlerMode.Request) action.Capabilities = CachePolicyFlags.BeginRequest;
			if (i >= arguments.Count) throw new App.Errors.NotEnoughArgumentsException();
			action.HeaderName = arguments[i++];
			if (action.IsPersistent)
			{
				if (i >= arguments.Count) throw new App.Errors.NotEnoughArgumentsException();
				action.Value = arguments[i++];
			}
			if (action.IsRegex)
			{
				if (i >= arguments.Count) throw new App.Errors.NotEnoughArgumentsException();
				action.Replacement = arguments[i++];
			}
			if (i < arguments.Count && arguments[i].StartsWith("env=", StringComparison.OrdinalIgnoreCase)) action.Pattern2 = arguments[i].Substring(4);
			return action;
		}
	}

	internal sealed partial class EchoHeaderAction
	{
		/// <summary>
		/// Copies each request header whose name matches the action's pattern into the response.
		/// </summary>
		protected override void ApplyToHeaders(string value, string substitution, IRequestContext context, System.Collections.Specialized.NameValueCollection headers)
		{
			System.Text.RegularExpressions.Regex names = new System.Text.RegularExpressions.Regex(headerName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			foreach (string name in context.Request.Headers.AllKeys)
			{
				if (names.IsMatch(name)) headers[name] = context.Request.Headers[name];
			}
		}
	}

	// Obfuscated string holder: blank placeholder for a hidden string.
	internal static class RewriteMessages
	{
		internal static readonly string blq = "";
	}

	/// <summary>
	/// RewriteMap int:slug and dbd: maps.
	/// </summary>
	internal sealed class SlugMap : IPathResolver
	{
		public static readonly SlugMap Instance = new SlugMap();
		/// <summary>
		/// The key as a URL slug: lower case, each run of characters other than letters and digits one '-'.
		/// </summary>
		public string RewritePath(IRequestContext context, string path) { return System.Text.RegularExpressions.Regex.Replace(path.ToLowerInvariant(), @"[^\p{L}\p{Nd}]+", "-").Trim('-'); }
	}

	internal sealed class DbdMap : IPathResolver
	{
		private readonly string query;

		/// <summary>The source is the query; its %s takes the key (as a parameter).</summary>
		public DbdMap(string source, bool ignoreCase) { query = Http.ServerTools.ReplaceFirstOccurrence(source, "%s", "@KEY"); }

		/// <summary>The first column of the query's first row for the key, or null.</summary>
		public string RewritePath(IRequestContext context, string path)
		{
			using (System.Data.Common.DbConnection connection = context.AccessDatabaseConnection())
			{
				System.Data.Common.DbCommand command = connection.CreateCommand();
				command.CommandText = query;
				System.Data.Common.DbParameter key = command.CreateParameter();
				key.ParameterName = "@KEY";
				key.Value = path;
				command.Parameters.Add(key);
				object value = command.ExecuteScalar();
				return value == null || value is DBNull ? null : value.ToString();
			}
		}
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
	/// The rewrite engine's helpers under their 008 names: Talvotra.Ape.Mod.RewriteHelper's.
	/// </summary>
	internal static class RewriteFlagResolver
	{
		public static string SubstituteVariables(IRequestContext context, string text, GroupList ruleGroups, GroupList condGroups, List<RewriteMap> maps) { return Talvotra.Ape.Mod.RewriteHelper.SubstituteVariables(context, true, text, Groups(ruleGroups), Groups(condGroups), maps); }
		public static void WriteLog(IRequestContext context, int level, string format, object[] args) { Talvotra.Ape.Mod.RewriteHelper.WriteLog(context, level, format, args); }
		public static int ProcessProxy(IRequestContext context, Balancer.ScanFlags flags, string url) { return Talvotra.Ape.Mod.RewriteHelper.DoRewriteProxy(context, (Talvotra.Ape.Mod.EProxyOptions)flags, url); }

		static Talvotra.Ape.Common.TalvotraGroupCollection Groups(GroupList groups)
		{
			var collection = new Talvotra.Ape.Common.TalvotraGroupCollection();
			for (int i = 0; i < groups.GetGroupCount(); i++) collection.Add(groups[i]);
			return collection;
		}
	}

	partial class BrowserMatchRule
	{
		/// <summary>
		/// The condition (attribute regex, or the expression form) and then the variables:
		/// name (set to 1), name=value, or !name (unset).
		/// </summary>
		public IConditionSet ParseDirective()
		{
			int lastIndex;
			ICollection<ICondition> conditions = FilterParser.Parse(source, new ConditionFactory(GetOptions()), out lastIndex);
			List<string> variables = new List<string>();
			Http.ServerTools.ExtractQuotedValues(source.Substring(lastIndex + 1), variables);
			if (conditions.Count == 0 || variables.Count == 0) throw new App.Errors.NotEnoughArgumentsException();
			ConditionSet set = new ConditionSet(conditions);
			foreach (string variable in variables)
			{
				int equals = variable.IndexOf('=');
				DirectiveSetting setting = new DirectiveSetting();
				setting.Enabled = variable[0] != '!';
				setting.Value2 = (equals < 0 ? variable : variable.Substring(0, equals)).TrimStart('!');
				setting.Limit = equals < 0 ? "1" : variable.Substring(equals + 1);
				set.NamedConditions[setting.Value2] = setting;
			}
			return set;
		}
	}
}

namespace Balancer
{
	internal partial class ProxyConfig
	{
		public void SetProxyPass(string value) { SetProxyPass(value, false); }
	}
}
