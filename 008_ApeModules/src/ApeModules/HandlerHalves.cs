// Request-time halves the first commit lacks, in handlers and filters: placeholders.
namespace ApeModules
{
    internal partial class ReplaceFilter
    {
        // Not in the first commit: written with the module.
        protected override void Finish() { throw new System.NotImplementedException(); }
    }
}

namespace Capture
{
    internal sealed partial class StaticFileHandler
    {
        // Not in the first commit: written with the module.
        public override void Execute() { throw new System.NotImplementedException(); }
    }
}
