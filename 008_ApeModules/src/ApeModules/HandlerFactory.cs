/*
 * Gives a RewriteHandler with cost 0 to a valid request that has no body; every other request gets
 * null.
 */
using Core;

namespace ApeModules {
    internal class HandlerFactory : IResolver {
        public ModuleStream Resolve(IRequestContext ctx, string arg) {
            if(ctx.IsValid() && !ctx.HasBody()) {
                return new RewriteHandler(ctx, 0);
            }
            return null;
        }
    }
}
