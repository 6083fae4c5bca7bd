using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;
using RewriteMap = ApeModules.RewriteMap;

namespace Talvotra.Ape.Mod
{
	class RewriteHelper
	{
		// %{ENV:name} and %{HTTP:name}; %{NAME} and ${map:key|default} are Http.DirectivePatterns'.
		static readonly Regex EnvVariable = new Regex(@"%\{ENV:([^}]+)\}", RegexOptions.IgnoreCase);
		static readonly Regex HeaderVariable = new Regex(@"%\{HTTP:([^}]+)\}", RegexOptions.IgnoreCase);

		/// <summary>
		/// Writes to the RewriteLog file of the request's rewrite configuration when its
		/// RewriteLogLevel is at least loglevel.
		/// </summary>
		static public void WriteLog(IRequestContext requestContext, int loglevel, string message, params object[] args)
		{
			Modules.ModuleConfig config = ((global::Ape.Web.RequestContext)requestContext).ResultType as Modules.ModuleConfig;
			if (config == null || config.MaxSize < loglevel || string.IsNullOrEmpty(config.CacheSize)) return;
			string line = string.Format("{0} [{1}] ({2}) {3}\r\n", requestContext.GetServerVariable("REMOTE_ADDR"),
				System.DateTime.Now.ToString("dd/MMM/yyyy:HH:mm:ss zz00", System.Globalization.CultureInfo.InvariantCulture), loglevel, string.Format(message, args));
			lock (typeof(RewriteHelper)) System.IO.File.AppendAllText(config.CacheSize, line);
		}

		/// <summary>
		/// Expands $N/%N (with the formatter's conditionals and case changes), then %{ENV:x},
		/// %{HTTP:x}, %{VAR}, then ${map:key|default} until none is left (at most 99 rounds).
		/// </summary>
		static public string SubstituteVariables(IRequestContext requestContext, bool affectCache, string resultUrl, TalvotraGroupCollection grRule, TalvotraGroupCollection grCond, List<RewriteMap> maps)
		{
			RegexFormater formater = new RegexFormater(resultUrl, grRule, grCond);
			string value = formater.Format();
			value = EnvVariable.Replace(value, new EnviromentVariableReplacer(requestContext).ReplaceMatch);
			value = HeaderVariable.Replace(value, new HeaderVariableReplacer(requestContext, affectCache).ReplaceMatch);
			value = Http.DirectivePatterns.BalancerUrl.Replace(value, new ServerVariableReplacer(requestContext, affectCache).ReplaceMatch);
			for (int count = 0; maps != null && Http.DirectivePatterns.CookieRedirect.IsMatch(value) && ++count < 100; )
				value = Http.DirectivePatterns.CookieRedirect.Replace(value, m => LookupMap(requestContext, maps, m));
			return value;
		}

		/// <summary>
		/// ${map:key|default}: the map's value, else the default (empty without one); an unknown map
		/// gives the default too.
		/// </summary>
		static string LookupMap(IRequestContext requestContext, List<RewriteMap> maps, Match m)
		{
			string name = m.Groups[1].Value.ToLowerInvariant();
			foreach (RewriteMap map in maps)
			{
				if (map.MapName != name) continue;
				string value = map.Lookup(requestContext, m.Groups[2].Value);
				if (value != null) return value;
				break;
			}
			return m.Groups[3].Value;
		}

		/// <summary>
		/// Hands the request to the proxy; 2 tells the rule loop that the request is taken.
		/// </summary>
		static public int DoRewriteProxy(IRequestContext requestContext, EProxyOptions options, string location)
		{
			WriteLog(requestContext, 1, "go-ahead with proxy request {0} [OK]", location);
			System.Web.HttpContext.Current.Items[Balancer.EnvironmentKeys.ProxyUrlKey] = location;
			requestContext.SetHandlerType(EHandlerType.AhttpdProcessor);
			return 2;
		}

		static public string ReduceURI(IRequestContext requestContext, string url)
		{
			if(url.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
			{
				string host = requestContext.GetServerVariable("HTTP_HOST");
				string httpHostScheme;
				if(!Util.getRequest(requestContext).IsSecureConnection)
					httpHostScheme = string.Format("http://{0}", host);
				else
					httpHostScheme = string.Format("https://{0}", host);
				if(url.StartsWith(httpHostScheme, System.StringComparison.OrdinalIgnoreCase) && (url.Length == httpHostScheme.Length || url[httpHostScheme.Length] == '/'))
				{
					int n = url.IndexOf('/', httpHostScheme.Length);
					string sret = n >= 0 ? url.Substring(n) : url;
					WriteLog(requestContext, (int)ELogLevel.debug, "reduce {0} -> {1}", url, sret);
					return sret;
				}
			}

			return url;
		}
	}
}
