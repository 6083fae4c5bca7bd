using Core;

namespace ApeModules
{
    /// <summary>
    /// Carries no members of its own.
    /// </summary>
    internal class DefaultFreezeRule : IResolver
    {
        // Not in the first commit: written with the module.
        public Core.ModuleStream Resolve(Core.IRequestContext context, string name) { throw new System.NotImplementedException(); }
    }
}
