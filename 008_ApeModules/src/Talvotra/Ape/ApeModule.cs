/*
 * Attaches the module host to the ASP.NET request pipeline. Init gets the shared ApeModuleHost and
 * subscribes a handler to fourteen HttpApplication events. BeginRequest creates a fresh
 * RequestContext, and each later handler moves that runner to its stage flag and asks the host to
 * run the modules for that stage. Failures at the authentication and authorization stages end the
 * request with status 500, while failures at other stages are swallowed so the request continues.
 * Dispose releases the host.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace Talvotra.Ape
{
    using System.Web;
    using System.Web.Hosting;

    [Trial]
    public partial class ApeModule : IHttpModule
    {
        /// <summary>
        /// Host shared through GetOrCreateInstance. Each handler still checks it for null before
        /// calling it.
        /// </summary>
        private ApeModuleHost m_Services;
        /// <summary>
        /// Runner for the request now in flight. Each module instance belongs to one
        /// HttpApplication, which handles one request at a time, so one field is enough.
        /// </summary>
        private RequestContext m_Runner;

        public ApeModule()
            : base()
        {
        }

        /// <summary>
        /// Hooks every pipeline stage to the shared host. Exceptions are rethrown, so a failing
        /// GetOrCreateInstance stops the application from starting instead of serving requests
        /// unprocessed; a refused EULA still leaves no handlers. Handlers attached before a
        /// failure stay attached.
        /// </summary>
        void IHttpModule.Init(HttpApplication httpApp)
        {
            try
            {
                // Every handler below depends on this call having returned. The LicenseException
                // catch is the only one that does not rethrow.
                this.m_Services = ApeModuleHost.GetOrCreateInstance(this);
                // The order of these subscriptions does not matter, because ASP.NET raises the
                // events in its own fixed pipeline order. Each handler advances the runner to the
                // matching stage.
                httpApp.BeginRequest += new EventHandler(OnBeginRequest);
                httpApp.AuthenticateRequest += new EventHandler(OnAuthenticateRequest);
                httpApp.AuthorizeRequest += new EventHandler(OnAuthorizeRequest);
                httpApp.ResolveRequestCache += new EventHandler(OnResolveRequestCache);
                httpApp.PostResolveRequestCache += new EventHandler(OnPostResolveRequestCache);
                httpApp.PostMapRequestHandler += new EventHandler(OnPostMapRequestHandler);
                httpApp.PreRequestHandlerExecute += new EventHandler(OnPreRequestHandlerExecute);
                httpApp.PostRequestHandlerExecute += new EventHandler(OnPostRequestHandlerExecute);
                httpApp.ReleaseRequestState += new EventHandler(OnReleaseRequestState);
                httpApp.PostReleaseRequestState += new EventHandler(OnPostReleaseRequestState);
                httpApp.UpdateRequestCache += new EventHandler(OnUpdateRequestCache);
                httpApp.PostUpdateRequestCache += new EventHandler(OnPostUpdateRequestCache);
                httpApp.EndRequest += new EventHandler(OnEndRequest);
                httpApp.PreSendRequestHeaders += new EventHandler(OnPreSendRequestHeaders);
            }
            catch (LicenseException)
            {
            }
            catch (ApeMessageException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        void IHttpModule.Dispose()
        {
            try
            {
                // Errors while releasing are ignored, so disposal does not throw.
                ApeModuleHost.ReleaseInstance();
            }
            catch( System.Exception )
            {
            }
        }

        /// <summary>
        /// A new runner per request, moved to its first stage; failures leave the request to pass
        /// through unprocessed.
        /// </summary>
        private void OnBeginRequest(Object source, EventArgs e)
        {
            try
            {
                // Replacing the runner drops any state left from the previous request handled by
                // this instance.
                this.m_Runner = new RequestContext();
                // Received marks the starting stage. The source is the HttpApplication raising the
                // event, or null if it is some other object.
                m_Runner.Advance( CachePolicyFlags.Received, source as HttpApplication );
                if( m_Services != null )
                {
                    m_Services.ProcessHTTPModuleOrder( m_Runner );
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void OnAuthenticateRequest(Object source, EventArgs e)
        {
            try
            {
                // The runner is missing only if no BeginRequest on this instance ever created one,
                // and then the stage is skipped instead of processed without context.
                if( this.m_Runner != null )
                {
                    m_Runner.Advance( CachePolicyFlags.AuthenticateRequest, source as HttpApplication );
                    if( m_Services != null )
                    {
                        m_Services.ProcessHTTPModuleOrder( m_Runner );
                    }
                }
            }
            catch (System.Exception)
            {
                // Unlike most stages, an authentication error is not swallowed. The request is
                // ended with 500 so that it does not reach the handler.
                FailRequest( source as HttpApplication );
            }
        }

        private static void FailRequest(HttpApplication httpApp)
        {
            // Null when the event source was not an HttpApplication, and then there is no request
            // to end.
            if( httpApp == null )
            {
                return;
            }
            try
            {
                // Setting the status throws once headers have been sent. That error is ignored so
                // that CompleteRequest still runs.
                httpApp.Response.StatusCode = 500;
            }
            catch (System.Exception)
            {
            }
            // CompleteRequest makes ASP.NET skip the remaining stages and go on to EndRequest, so
            // OnEndRequest still runs for this runner.
            httpApp.CompleteRequest();
        }

        private void OnAuthorizeRequest(Object source, EventArgs e)
        {
            try
            {
                if( this.m_Runner != null )
                {
                    m_Runner.Advance( CachePolicyFlags.AuthorizeRequest, source as HttpApplication );
                    if( m_Services != null )
                    {
                        m_Services.ProcessHTTPModuleOrder( m_Runner );
                    }
                }
            }
            catch (System.Exception)
            {
                // As with authentication, an authorization error ends the request with 500 instead
                // of letting it through.
                FailRequest( source as HttpApplication );
            }
        }

        private void OnResolveRequestCache(Object source, EventArgs e)
        {
            try
            {
                if( this.m_Runner != null )
                {
                    // From this stage on, errors are swallowed and the request continues through
                    // the pipeline.
                    m_Runner.Advance( CachePolicyFlags.ResolveRequestCache, source as HttpApplication );
                    if( m_Services != null )
                    {
                        m_Services.ProcessHTTPModuleOrder( m_Runner );
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void OnPostResolveRequestCache(Object source, EventArgs e)
        {
            try
            {
                if( this.m_Runner != null )
                {
                    m_Runner.Advance( CachePolicyFlags.PostResolveRequestCache, source as HttpApplication );
                    if( m_Services != null )
                    {
                        m_Services.ProcessHTTPModuleOrder( m_Runner );
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void OnPostMapRequestHandler(Object source, EventArgs e)
        {
            try
            {
                if( this.m_Runner != null )
                {
                    m_Runner.Advance( CachePolicyFlags.PostMapRequestHandler, source as HttpApplication );
                    if( m_Services != null )
                    {
                        m_Services.ProcessHTTPModuleOrder( m_Runner );
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void OnPreRequestHandlerExecute(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					// Raised just before the mapped handler runs, and PostRequestHandlerExecute
					// just after it.
					m_Runner.Advance( CachePolicyFlags.PreRequestHandlerExecute, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}        
        }

        private void OnPostRequestHandlerExecute(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.PostRequestHandlerExecute, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}  
        }

        private void OnReleaseRequestState(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.ReleaseRequestState, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}
        }

        private void OnPostReleaseRequestState(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.PostReleaseRequestState, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}
        }

        private void OnUpdateRequestCache(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.UpdateRequestCache, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}        
        }

        private void OnPostUpdateRequestCache(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.PostUpdateRequestCache, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}        
        }

        private void OnEndRequest(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null )
				{
					m_Runner.Advance( CachePolicyFlags.EndRequest, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}        
        }

        /// <summary>
        /// Headers sent at the end of the request (after EndRequest); a handler that flushes them
        /// earlier (Mono's static files) would put the stages out of order, so that case is left out.
        /// </summary>
        private void OnPreSendRequestHeaders(Object source, EventArgs e)
        {
			try
			{
				if( this.m_Runner != null && m_Runner.State2 == CachePolicyFlags.EndRequest )
				{
					m_Runner.Advance( CachePolicyFlags.PreSendRequestHeaders, source as HttpApplication );
					if( m_Services != null )
					{
						m_Services.ProcessHTTPModuleOrder( m_Runner );
					}
				}
			}
			catch (System.Exception)
			{
			}
        }
    }
}
