/*
 * Returns the form field named by the match's first capture group and marks the context's form as
 * read whether or not that field exists.
 */
using System.Text.RegularExpressions;
using Core;
using Http;

namespace Modules
{
    internal sealed class FormVariableResolver
    {
        private readonly IRequestContext context;

        public FormVariableResolver(IRequestContext context)
        {
            this.context = context;
        }

        public string ResolveFormField(Match match)
        {
            string name = match.Groups[1].Value;
            string value = Http.ServerTools.GetRequest(context).Form[name];
            context.FormRead = true;
            return value;
        }
    }
}
