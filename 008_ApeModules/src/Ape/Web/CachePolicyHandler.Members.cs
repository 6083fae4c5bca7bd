/*
 * Offers a static factory that builds a CachePolicyHandler for one request.
 */
namespace Ape.Web
{
    internal partial class CachePolicyHandler
    {
        public static CachePolicyHandler CreateOutputWriter(RequestContext request)
        {
            return new CachePolicyHandler(request);
        }
    }
}
