/*
 * Only stores the request context passed to its constructor; it has no other members.
 */
using Core;

namespace Modules
{
    internal sealed class GroupValueProvider
    {
        private readonly IRequestContext context;

        public GroupValueProvider(IRequestContext context)
        {
            this.context = context;
        }
    }
}
