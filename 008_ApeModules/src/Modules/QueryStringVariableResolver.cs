/*
 * Returns the query-string value named by a regex match's first capture group; unlike the form
 * resolvers, it does not set FormRead on the context.
 */
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
    internal sealed class QueryStringVariableResolver
    {
        private readonly IRequestContext context;

        public QueryStringVariableResolver(IRequestContext context)
        {
            this.context = context;
        }

        public string ResolveQueryString(Match match)
        {
            string name = match.Groups[1].Value;
            string value = Http.ServerTools.GetRequest(context).QueryString[name];
            return value;
        }
    }
}
