using System.Text.RegularExpressions;
using System.Web;
using f;
using g;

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
            HttpCookie cookie = ConfigParser.GetRequest(context).Cookies[name];
            if (cookie != null)
            {
                value = cookie.Value;
            }
            return value;
        }
    }
}
