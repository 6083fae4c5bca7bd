/*
 * Keeps the request context it is constructed with, as an output writer bound to that request.
 */
using System.Web;

namespace Ape.Web
{
    internal partial class CachePolicyHandler : Core.IOutputWriter
    {
        readonly RequestContext _request;
        public CachePolicyHandler(RequestContext request)
        {
            _request = request;
        }
    }
}
