using System;
using System.Collections.Generic;
using Core;

namespace ApeModules
{
    partial class FilterConfig
    {
        // Not in the first commit: written with the module.
        public Boolean SetChain(List<String> arguments) { throw new NotImplementedException(); }
        public Boolean SetProtocol(String filterName, String providerName, String flags) { throw new NotImplementedException(); }
    }

    partial class FilterProvider
    {
        // The value a provider tests: a request header (req=), environment variable (env=),
        // response header (resp=) or the response content type.
        private String GetRequestHeader(IRequestContext context)
        {
            return context.Request.Headers[this.dispatch.Substring("req=".Length)];
        }

        // Not in the first commit: written with the module.
        private String GetEnvironmentVariable(IRequestContext context) { throw new NotImplementedException(); }

        private String GetResponseHeader(IRequestContext context)
        {
            return context.Response.Headers[this.dispatch.Substring("resp=".Length)];
        }

        private static String GetContentType(IRequestContext context)
        {
            return context.Response.ContentType;
        }
    }
}
