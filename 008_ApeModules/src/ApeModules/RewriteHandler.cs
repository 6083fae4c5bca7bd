using Http;
using Core;

namespace ApeModules {
    /// <summary>
    /// Buffered text stream that carries the link rewriting of a response.
    /// </summary>
    internal partial class RewriteHandler : TextBufferedStream {
        public RewriteHandler(IRequestContext ctx, long cost)
            : base(ctx, cost) {
        }

        public override string ModuleName {
            get {
                return SeoModule.DefaultModuleName;
            }
        }

        public override int ModuleVersion {
            get {
                // Fixed version reported for this module.
                return 5;
            }
        }
    }
}
