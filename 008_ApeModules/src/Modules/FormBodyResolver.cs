/*
 * Returns the request's form collection in its string form for a regex match evaluator, ignoring
 * the match, and then sets FormRead on the context.
 */
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
    internal sealed class FormBodyResolver
    {
        private readonly IRequestContext context;

        public FormBodyResolver(IRequestContext context)
        {
            this.context = context;
        }

        public string ResolveFormBody(Match match)
        {
            string body = Http.ServerTools.GetRequest(context).Form.ToString();
            context.FormRead = true;
            return body;
        }
    }
}
