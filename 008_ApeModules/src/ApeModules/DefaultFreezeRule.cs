using Core;

namespace ApeModules
{
    /// <summary>
    /// Carries no members of its own.
    /// </summary>
    internal class DefaultFreezeRule : IResolver
    {
        // Placeholder: its body is missing (it throws).
        public Core.ModuleStream Resolve(Core.IRequestContext context, string name) { throw new System.NotImplementedException(); }
    }
}
