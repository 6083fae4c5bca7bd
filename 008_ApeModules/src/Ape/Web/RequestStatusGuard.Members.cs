using System.Collections.Specialized;
using Core;

namespace Ape.Web
{
    internal partial class RequestStatusGuard
    {
        /// <summary>
        /// Throws where the host does not let the module use the response header and server
        /// variable collections directly.
        /// </summary>
        private static void Initialize(IRequestContext ctx)
        {
            NameValueCollection headers = ctx.Response.Headers;
            NameValueCollection variables = ctx.Request.ServerVariables;
            variables.Set(Http.ServerInfo.HandlerTypeVariable, variables.Get(Http.ServerInfo.HandlerTypeVariable));
        }

        /// <summary>
        /// The response headers: the host's own collection when it can be used, else the wrapper.
        /// </summary>
        public static NameValueCollection GetQueryParams(RequestContext ctx)
        {
            return EvaluateOnce(ctx) == RequestKind.Success ? ctx.Response.Headers : Headers(ctx);
        }

        /// <summary>
        /// The server variables: the host's own collection when it can be used, else the wrapper.
        /// </summary>
        public static NameValueCollection GetRequestHeaders(RequestContext ctx)
        {
            return EvaluateOnce(ctx) == RequestKind.Success ? ctx.Request.ServerVariables : ServerVariablesCollection(ctx);
        }
    }
}
