/*
 * Looks up a request cookie whose name comes from the first capture group of a regex match, for
 * use as a match evaluator; a missing cookie yields an empty string rather than null.
 */
using System.Text.RegularExpressions;
using System.Web;
using Core;
using Http;

namespace Modules
{
    internal sealed class CookieVariableResolver
    {
        private readonly IRequestContext context;

        public CookieVariableResolver(IRequestContext context)
        {
            this.context = context;
        }

        public string ResolveCookie(Match match)
        {
            string value = "";
            string name = match.Groups[1].Value;
            HttpCookie cookie = Http.ServerTools.GetRequest(context).Cookies[name];
            if (cookie != null)
            {
                value = cookie.Value;
            }
            return value;
        }
    }
}
