/*
 * Resolves a request value named by a regex match's first capture group, upper-casing the name
 * first so that foo and FOO resolve alike. ResolveBuiltin is consulted first, and only a null
 * result falls back to the context's server variable.
 */
using System.Text.RegularExpressions;
using Core;

namespace Modules
{
    internal sealed partial class RequestValueResolver
    {
        private readonly IRequestContext context;

        private readonly bool extended;

        public RequestValueResolver(IRequestContext context, bool extended)
        {
            this.context = context;
            this.extended = extended;
        }

        public string ResolveRequestValue(Match match)
        {
            string name = match.Groups[1].Value.ToUpperInvariant();
            return ResolveBuiltin(name) ?? context.GetServerVariable(name);
        }
    }
}
