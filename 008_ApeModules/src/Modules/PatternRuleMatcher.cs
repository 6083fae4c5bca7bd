/*
 * Keeps a request context and a list of rewrite map entries passed at construction; the list is
 * stored by reference, so later changes made by the caller are visible here.
 */
using System.Collections.Generic;
using Core;

namespace Modules
{
    internal sealed class PatternRuleMatcher
    {
        private readonly IRequestContext context;

        private readonly List<RewriteMapEntry> entries;

        public PatternRuleMatcher(IRequestContext context, List<RewriteMapEntry> entries)
        {
            this.context = context;
            this.entries = entries;
        }
    }
}
