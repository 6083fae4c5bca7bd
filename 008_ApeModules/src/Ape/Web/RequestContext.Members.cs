using System;
using System.Web;
using Core;
using Http;
using Talvotra.Ape;

namespace Ape.Web
{
    /// <summary>
    /// The request members of IRequestContext that RequestContext.cs does not hold.
    /// </summary>
    internal partial class RequestContext
    {
        public HttpRequest Request
        {
            get { return _httpApp.Request; }
        }

        public HttpResponse Response
        {
            get { return _httpApp.Response; }
        }

        public bool IsSubrequestRequired { get; set; }

        /// <summary>
        /// Adds the message to this request's log (Log2) and hands it to the server's error log.
        /// </summary>
        public void Log(ELogLevel level, object source, string format, params object[] args)
        {
            _log.AppendFormat("[{0}] {1}: ", level, source);
            _log.AppendFormat(format, args);
            _log.AppendLine();
            if (ApeModuleHost.Instance != null) ApeModuleHost.Instance.Log(level, source, format, args);
        }

        /// <summary>
        /// Stores the handler type that Handler dispatches on and maps the request to Handler
        /// through its extension (.apehandler).
        /// </summary>
        public void SetHandlerType(EHandlerType type)
        {
            _httpApp.Context.Items[ServerInfo.HandlerTypeVariable] = type;
            _httpApp.Context.RewritePath(_httpApp.Request.FilePath + ServerInfo.HandlerExtension, "", _httpApp.Request.QueryString.ToString(), false);
        }

        /// <summary>
        /// Ends the module processing of this request; the request itself goes on.
        /// </summary>
        public void Dispose()
        {
            _finalized = true;
        }

        public string GetFilePath()
        {
            return _httpApp.Request.PhysicalPath;
        }

        public void InitRequestedFile()
        {
            SetVirtualPath(_httpApp.Request.FilePath);
        }

        /// <summary>
        /// True for an HTML response.
        /// </summary>
        public bool IsValid()
        {
            string type = _httpApp.Response.ContentType;
            return type != null && type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for a gzip-encoded response.
        /// </summary>
        public bool HasBody()
        {
            string encoding = _httpApp.Response.Headers["Content-Encoding"];
            return encoding != null && encoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True for a chunked response.
        /// </summary>
        public bool __nd9b459ca68dcfe4f6cdab3d9()
        {
            string encoding = _httpApp.Response.Headers["Transfer-Encoding"];
            return encoding != null && encoding.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Read through the request's server variable collection, so that variables the modules set
        /// (env, RewriteServerVariable) are seen.
        /// </summary>
        public string GetServerVariable(string name)
        {
            return _requestHeaders != null ? _requestHeaders[name] : _httpApp.Request.ServerVariables[name];
        }

        /// <summary>
        /// An open connection of the dbd module's configuration (DBDriver, DBDParams) for this request.
        /// </summary>
        public System.Data.Common.DbConnection AccessDatabaseConnection()
        {
            return ((Modules.DbdConfig)_primary.GetNode(Modules.DbdModule.ModuleNameValue)).OpenConnection();
        }

        private bool IsHeadersSent()
        {
            return _httpApp.Response.HeadersWritten;
        }

        private string GetSessionId()
        {
            return _httpApp.Context.Session == null ? "" : _httpApp.Context.Session.SessionID;
        }

        /// <summary>
        /// Answers with the status: the location (if any) and the standard page with the details.
        /// </summary>
        public void EndWithError(int status, string location, string details)
        {
            string statusLine;
            string body;
            HttpResponses.BuildErrorResponse((HttpStatus)status, _httpApp.Request.Url.ToString(), _httpApp.Request.HttpMethod, details, out statusLine, out body);
            HttpResponse response = _httpApp.Response;
            response.Clear();
            response.StatusCode = status;
            if (!string.IsNullOrEmpty(location))
            {
                response.RedirectLocation = location;
            }
            response.Write(body);
            End();
        }
    }
}
