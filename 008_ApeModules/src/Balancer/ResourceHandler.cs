/*
 * Part of the handler that serves the balancer-manager page. It keeps the HttpContext given to its
 * constructor and passes the callback to HandlerBase. Messages go through _log, and logMessage
 * drops them while that field is null.
 */
using System;
using System.Web;
using Core;
using Http;

namespace Balancer
{
    /// <summary>
    /// Balancer administrative utility for Ape
    /// </summary>
    partial class ResourceHandler : HandlerBase
    {
        /// <exclude/>
        public const string BalancerManagerPath = "balancer-manager";

        private string _url;
        private readonly HttpContext _context;
        /// <summary>
        /// Logging is skipped while this is null.
        /// </summary>
        private IRequestContext _log;
        private ProxyConfig _proxyConfig;
        private BalancerRegistry _balancers;

        /// <exclude/> 
        public ResourceHandler( HttpContext ctx, AsyncCallback cb ) : base( cb )
        {
            // The context is stored once and cannot be replaced afterwards.
            _context = ctx;
        }


        /// <exclude/> 
        private void logMessage( Talvotra.Ape.ELogLevel level, string msg )
        {
            if (_log != null)
                _log.Log( level, this, msg, new object[0] );
        }

        /// <exclude/> 
        private void logInternalServerError()
        {
            logMessage( HttpStatus.InternalServerError );
        }
    }
}
