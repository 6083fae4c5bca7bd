/*
 * Only keeps a request context and an extended flag passed to its constructor.
 */
using Core;

namespace Modules
{
    internal sealed class HeaderMatcher
    {
        private readonly IRequestContext context;

        private readonly bool extended;

        public HeaderMatcher(IRequestContext context, bool extended)
        {
            this.context = context;
            this.extended = extended;
        }
    }
}
