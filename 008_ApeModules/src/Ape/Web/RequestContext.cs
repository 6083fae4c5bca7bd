/*
 * Holds the per-request state of an ASP.NET request and publishes itself in HttpContext.Items so
 * the static Current property can find it from anywhere in that request. Callers drive it through
 * Advance, which only lets the pipeline state move forward; reaching Received copies the file path
 * and builds the query, header, output-writer and header-store objects that the other getters
 * read. Cookies, context items, string values, Session and Pipeline are created on first read.
 * End, Finish, SetStatus and Abort set the handled and authenticated flags that IsHandled and
 * TryAuthenticate report.
 */
using ApeModules;
using Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Ape.Web
{
    internal partial class RequestContext : LoggerBase, IRequestContext
    {
        private const string FORWARDED_URL_HEADER = "X-REQUEST-URI";
        private const string IIS_RQ_REWRITE_FORWARDED_URL_HEADER = "X-Rewrite-Url";

        /// <summary>
        /// Advance writes this instance into HttpContext.Items under this key and Current reads it
        /// back, so both must use the same key.
        /// </summary>
        private static readonly string REQUEST_CONTEXT_KEY = Balancer.EnvironmentKeys.RequestContextKey;

        private RequestContext2 _wrapper;

        private Dictionary<string, object> _contextItems;
        private CachePolicyFlags _state;
        private HttpApplication _httpApp;
        private bool _authenticated;
        private bool _handled;
        private bool _suppressed;
        private bool _finalized;
        private IPolicy _resultType;
        private string _virtualPath;
        private int _retryCount;
        private HttpCookieCollection _cookies;
        private GlobalConfigFile _globalConfig;
        private IUrlContext _renderer;
        private ConfigBlock _primary;
        private ConfigBlock _secondary;
        private string _body;
        private Dictionary<string, string> _stringValues;
        private IOutputWriter _configuration;
        private NameValueCollection _requestHeaders;
        private NameValueCollection _queryParams;
        private FilterPipeline _session;
        private HeaderStore _store;
        private ParameterStore _pipeline;
        /// <summary>
        /// Set once by the constructor from local time and exposed through CreatedAt.
        /// </summary>
        private readonly DateTime _creationTime;
        private bool _isReady;
        private readonly Dictionary<string, CachePolicyFlags> _allowedStates = new Dictionary<string, CachePolicyFlags>();
        private bool _cacheEnabled = true;
        private bool _enabled = true;

        private readonly StringBuilder _log = new StringBuilder();

        public RequestContext()
        {
            _creationTime = DateTime.Now;
        }

        public DateTime CreatedAt
        {
            get { return _creationTime; }
        }

        /// <summary>
        /// Returns null when there is no HttpContext, and also when Advance has not yet stored this
        /// object in the request's items.
        /// </summary>
        internal static RequestContext Current
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                if (ctx != null)
                {
                    return (RequestContext)ctx.Items[REQUEST_CONTEXT_KEY];
                }
                return null;
            }
        }

        internal RequestContext2 Wrapper
        {
            get { return _wrapper; }
        }

        internal bool IsFinalized
        {
            get { return _finalized; }
            set { _finalized = value; }
        }

        /// <summary>
        /// Wraps _requestHeaders, so it must run after InitRequestHeaders or the store is built
        /// over null.
        /// </summary>
        private void InitStore()
        {
            _store = new HeaderStore(_requestHeaders);
        }

        internal void SetVirtualPath(string path)
        {
            _virtualPath = path;
        }

        internal void Suppress()
        {
            _suppressed = true;
        }

        internal void Resume()
        {
            _suppressed = false;
        }

        /// <summary>
        /// A state whose integer value is not greater than the current one throws, so repeating the
        /// same state fails unless it is PreHandleRequest, which is always accepted and can move
        /// the state back.
        /// </summary>
        internal void Advance(CachePolicyFlags state, HttpApplication application)
        {
            if (state == CachePolicyFlags.PreHandleRequest || ((int)state) > ((int)_state))
            {
                _state = state;
                _httpApp = application;
                // Re-stored on every accepted transition so Current returns this instance for the
                // request owned by the latest application.
                _httpApp.Context.Items[REQUEST_CONTEXT_KEY] = this;
            }
            else
            {
                throw new ArgumentException("Invalid new state." + state + " old state " + _state);
            }

            // The order matters here: headers are read before InitStore wraps them, and the query,
            // header and writer values stay null until this state is reached.
            if (state == CachePolicyFlags.Received)
            {
                // _body holds the request file path, not the content; ReadBody returns it and
                // IsDebug tests its prefix.
                _body = application.Request.FilePath;
                InitQueryParams();
                InitRequestHeaders();
                InitConfiguration();
                InitStore();
            }
        }

        /// <summary>
        /// Clears only the flag that End sets; the authenticated flag set by Finish stays as it is.
        /// </summary>
        internal void ResetEnded()
        {
            _handled = false;
        }

        private void InitQueryParams()
        {
            _queryParams = RequestStatusGuard.GetQueryParams(this);
        }

        private void InitRequestHeaders()
        {
            _requestHeaders = RequestStatusGuard.GetRequestHeaders(this);
        }

        private void InitConfiguration()
        {
            _configuration = CachePolicyHandler.CreateOutputWriter(this);
        }

        /// <summary>
        /// Needs _httpApp, which is only set once Advance has run.
        /// </summary>
        private void DisableKernelCache()
        {
            _httpApp.Response.DisableKernelCache();
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a key that was never added.
        /// </summary>
        private CachePolicyFlags LastAllowedState(string key)
        {
            return _allowedStates[key];
        }

        public CachePolicyFlags State2
        {
            get { return _state; }
        }

        public HttpApplication Application2
        {
            get { return _httpApp; }
        }

        public IUrlContext Renderer
        {
            get { return _renderer; }
            set { _renderer = value; }
        }

        public bool IsSuppressed
        {
            get { return _suppressed; }
        }

        public Dictionary<String, Object> ContextItems
        {
            get
            {
                if (_contextItems == null)
                {
                    _contextItems = new Dictionary<string, object>();
                }
                return _contextItems;
            }
        }

        public String VirtualPath
        {
            get
            {
                return _virtualPath;
            }
        }

        public IOutputWriter Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// Built from the raw Cookie header on first read and reused afterwards, so cookies added
        /// to the request later are not seen.
        /// </summary>
        public HttpCookieCollection Cookies2
        {
            get
            {
                if (_cookies == null)
                {
                    InitCookies();
                }
                return _cookies;
            }
        }

        /// <summary>
        /// Parses the header by hand. For "a=1; b=; =x; c=d=e", "a" becomes 1; " b=" has its '=' as
        /// the last character and is skipped; "=x" has no name and is skipped; " c=d=e" splits at
        /// the first '=', giving name "c" and value "d=e". The index checks run before Trim, so
        /// leading spaces count toward the position of '='.
        /// </summary>
        private void InitCookies()
        {
            _cookies = new HttpCookieCollection();

            string sCookie = _httpApp.Request.Headers.Get("Cookie");
            if (!string.IsNullOrEmpty(sCookie))
            {
                string[] sCookies = sCookie.Split(new char[] { ';' });
                foreach (string cookie in sCookies)
                {
                    if (string.IsNullOrEmpty(cookie))
                    {
                        continue;
                    }
                    int Eqi = cookie.IndexOf('=');
                    if (Eqi > 0 && Eqi < cookie.Length - 1)
                    {
                        HttpCookie cookieObject = new HttpCookie(cookie.Substring(0, Eqi).Trim(), cookie.Substring(Eqi + 1).Trim());
                        _cookies.Add(cookieObject);
                    }
                }
            }
        }

        /// <summary>
        /// Calls RequestStatusGuard again on every read instead of keeping the result here.
        /// </summary>
        public RequestKind Snapshot
        {
            get { return RequestStatusGuard.EvaluateOnce((IRequestContext)this); }
        }

        public NameValueCollection QueryParams
        {
            get { return _queryParams; }
        }

        public NameValueCollection RequestHeaders
        {
            get { return _requestHeaders; }
        }

        public Dictionary<string, string> StringValues
        {
            get
            {
                if (_stringValues == null)
                {
                    _stringValues = new Dictionary<string, string>();
                }
                return _stringValues;
            }
        }

        public bool IsCacheEnabled
        {
            get { return _cacheEnabled; }
            set { _cacheEnabled = value; }
        }

        public IPolicy ResultType
        {
            get { return _resultType; }
            set { _resultType = value; }
        }

        public int RetryCount
        {
            get
            {
                return _retryCount;
            }
            set
            {
                _retryCount = value;
            }
        }

        public override string ToString()
        {
            return "RequestContext";
        }

        public string ReadBody()
        {
            return _body;
        }

        /// <summary>
        /// Only reports the flag set by Finish or SetStatus; it performs no check of its own.
        /// </summary>
        public bool TryAuthenticate()
        {
            return _authenticated;
        }

        public bool IsHandled()
        {
            return _handled;
        }

        /// <summary>
        /// Only turns off IsCacheEnabled; no other state is cleared.
        /// </summary>
        public void Reset()
        {
            _cacheEnabled = false;
        }

        /// <summary>
        /// Forwards with an empty string as the third argument.
        /// </summary>
        public void EndWithError(int status, string message)
        {
            EndWithError(status, message, "");
        }

        /// <summary>
        /// Drops the query string, then collapses doubled slashes in one pass. For example,
        /// "/a//b?x=1" becomes "/a/b", but "///" becomes "//" because Replace does not rescan the
        /// text it has just written.
        /// </summary>
        public string GetHeader(string path)
        {
            int queryIndex = path.IndexOf('?');
            if (queryIndex != -1)
            {
                path = path.Substring(0, queryIndex);
            }
            path = path.Replace("//", "/");
            path = path.Replace("\\\\", "\\");
            return path;
        }

        /// <summary>
        /// Any exception from DisableKernelCache is caught and ignored, so Commit returns normally
        /// even before Advance has set the application.
        /// </summary>
        public void Commit()
        {
            try
            {
                DisableKernelCache();
            }
            catch (Exception)
            {
            }
        }

        public void Finish()
        {
            _authenticated = true;
            End();
        }

        /// <summary>
        /// Always passes 500 and an empty message to EndWithError, then calls CompleteRequest,
        /// which makes ASP.NET skip the remaining pipeline events up to EndRequest.
        /// </summary>
        public void SetStatus(int status)
        {
            EndWithError(500, "");
            _authenticated = true;
            _httpApp.CompleteRequest();
        }

        /// <summary>
        /// Marks the request authenticated and handled, then ends the pipeline early through
        /// CompleteRequest.
        /// </summary>
        public void Abort()
        {
            Finish();
            _httpApp.CompleteRequest();
        }

        public void End()
        {
            _handled = true;
        }

        public ConfigBlock Primary
        {
            get { return _primary; }
            set { _primary = value; }
        }

        public ConfigBlock Secondary
        {
            get { return _secondary; }
            set { _secondary = value; }
        }

        /// <summary>
        /// The filter pipeline is created with this context on first read and reused on later
        /// reads.
        /// </summary>
        public IBodyBuffer Session
        {
            get
            {
                if (_session == null)
                {
                    _session = new FilterPipeline(this);
                }
                return _session;
            }
        }

        public IVariableStore Store
        {
            get { return _store; }
        }

        /// <summary>
        /// The result of IsHeadersSent is captured at the first read only; later reads return the
        /// same store, even if headers have been sent since.
        /// </summary>
        public IItemBag Pipeline
        {
            get
            {
                if (_pipeline == null)
                {
                    _pipeline = new ParameterStore(IsHeadersSent());
                }
                return _pipeline;
            }
        }

        public string Log2
        {
            get { return _log.ToString(); }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { _isReady = value; }
        }

        /// <summary>
        /// Reports true whenever GetSessionId returns a non-empty value, and false for null or
        /// empty.
        /// </summary>
        public bool HasError()
        {
            string sessionId = GetSessionId();
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the path saved at Received, so it throws NullReferenceException if called before
        /// Advance has reached that state.
        /// </summary>
        public bool IsDebug()
        {
            return _body.StartsWith(EmbeddedModule.UrlPrefix);
        }
    }
}
