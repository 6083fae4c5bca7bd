/*
 * Declares DefaultFreezeRule as an internal IResolver with no members of its own.
 */
using Core;

namespace ApeModules
{
    internal class DefaultFreezeRule : IResolver
    {
    }
}
