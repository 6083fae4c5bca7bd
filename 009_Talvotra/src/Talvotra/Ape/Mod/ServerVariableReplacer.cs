/*
 * Expands a regex match into a server variable value: the name from the first capture group is
 * upper-cased, checked against a fixed set of computed variables, and otherwise read from the
 * request context's server variables. Computed lookups may also change response caching, and
 * errors while computing are logged before falling back to the plain lookup.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;
using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Mod
{
	internal sealed class ServerVariableReplacer
	{

		private readonly IRequestContext _requestContext;
		private readonly bool _affectCache;

		public ServerVariableReplacer(IRequestContext requestContext, bool affectCache)
		{
			_requestContext = requestContext;
			_affectCache = affectCache;
		}

		public string ReplaceMatch(Match m)
		{
			var variable = m.Groups[1].Value.ToUpperInvariant();
			// Example: a match on "http_port" becomes "HTTP_PORT", which the special lookup maps
			// to the SERVER_PORT value; a name it does not know returns null, so GetServerVariable
			// is used.
			return LookUpSpecialVariable(variable) ?? _requestContext.GetServerVariable(variable);
		}

		private string LookUpSpecialVariable(string variable)
		{
			try
			{
				// This runs before the switch, so with cache affecting on, server caching is
				// disabled for every variable looked up, including ones not in the list.
				if(_affectCache)
				{
					Util.getResponse(_requestContext).Cache.SetNoServerCaching();
				}

				switch(variable.ToUpperInvariant())
				{
					case "HTTP_PORT":
						return _requestContext.GetServerVariable("SERVER_PORT");
					case "QUERY_STRING":
						// Done even when cache affecting is off, so cached output varies by all
						// query parameters.
						Util.getResponse(_requestContext).Cache.VaryByParams["*"] = true;
						return _requestContext.GetServerVariable("QUERY_STRING");
					case "REQUEST_FILENAME":
					case "SCRIPT_FILENAME":
						return Util.getRequest(_requestContext).PhysicalPath;
					case "HTTPS":
						return Util.getRequest(_requestContext).IsSecureConnection? "on" : "off";
					case "THE_REQUEST":
						return string.Format("{0} {1} {2}",
						                     Util.getRequest(_requestContext).HttpMethod,
						                     Util.getRequest(_requestContext).RawUrl,
						                     _requestContext.GetServerVariable("SERVER_PROTOCOL"));
					case "REQUEST_URI":
						return Util.getRequest(_requestContext).RawUrl;
					case "REQUEST_VERSION":
						return Util.getRequest(_requestContext).Headers["VERSION"];
					case "REQUEST_METHOD":
						return Util.getRequest(_requestContext).Headers["METHOD"];
					case "API_VERSION":
					    return "20051115:4";
					case "REMOTE_IDENT":
						return "0";
					case "IS_SUBREQ":
						// Any nonzero subrequest level counts as a subrequest.
						return Util.SubrequestLevel(_requestContext) != 0? "true" : "false";
					case "DOCUMENT_ROOT":
                        return _requestContext.GetServerVariable("APPL_PHYSICAL_PATH");
					case "SERVER_ADMIN":
						return "Administrator";
					case "TIME":
						// This uses the server's local time, as yyyyMMddHHmmss; the fields below are
						// two digits and the weekday is its number (0 = Sunday).
						return DateTime.Now.ToString("yyyyMMddHHmmss");
					case "TIME_YEAR":
						return DateTime.Now.Year.ToString();
					case "TIME_MON":
						return DateTime.Now.Month.ToString("00");
					case "TIME_DAY":
						return DateTime.Now.Day.ToString("00");
					case "TIME_HOUR":
						return DateTime.Now.Hour.ToString("00");
					case "TIME_MIN":
						return DateTime.Now.Minute.ToString("00");
					case "TIME_SEC":
						return DateTime.Now.Second.ToString("00");
					case "TIME_WDAY":
						return ((int)DateTime.Now.DayOfWeek).ToString();
				}
			}
			catch(PathTooLongException ex)
			{
				// Errors such as an overlong physical path are logged as warnings and the method
				// returns null, so the caller falls back to GetServerVariable.
				_requestContext.Log(ELogLevel.warn, this, "{0}", ex.Message);
			}
			catch(Exception ex)
			{
				_requestContext.Log(ELogLevel.warn, this, "{0}", ex.Message);
			}

			return null;
		}
	}
}
