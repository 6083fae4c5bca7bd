using System.Collections.Generic;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
	class RewriteHelper
	{
		static public void WriteLog(IRequestContext requestContext, int loglevel, string message, params object[] args)
		{
		}

		/// <summary>
		/// Only the rule and condition groups are applied; the context, cache flag and maps are not
		/// used.
		/// </summary>
		static public string SubstituteVariables(IRequestContext requestContext, bool affectCache, string resultUrl, TalvotraGroupCollection grRule, TalvotraGroupCollection grCond, List<RewriteMap> maps)
		{
			RegexFormater formater = new RegexFormater(resultUrl, grRule, grCond);
			string value = formater.Format();
			return value;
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
				if(url.StartsWith(httpHostScheme, System.StringComparison.OrdinalIgnoreCase))
				{
					int n = url.IndexOf('/', httpHostScheme.Length);
					string sret = n >= 0 ? url.Substring(n) : url;
					WriteLog(requestContext, (int)ELogLevel.LOGLEVEL_DEBUG, "reduce {0} -> {1}", url, sret);
					return sret;
				}
			}

			return url;
		}
	}

	class RewriteMap
	{
		public RewriteMap(){}
	}
}
