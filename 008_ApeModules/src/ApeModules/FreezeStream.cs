/*
 * Buffered text stream for the link-freeze module: it passes its context and size limit to
 * TextBufferedStream and reports the module short name and version 5.
 */
using Core;
using Http;

namespace ApeModules
{
    internal partial class FreezeStream : TextBufferedStream
    {
        public FreezeStream(IRequestContext httpContext, long outputSize)
            : base(httpContext, outputSize)
        {
        }

        public override string ModuleName
        {
            get
            {
                return LinkFreezeModule.ModuleShortName;
            }
        }

        public override int ModuleVersion
        {
            get
            {
                return 5;
            }
        }
    }
}
