/*
 * Holds the core per-directory settings of one configuration context and applies them to requests
 * as an IPolicy. Parsing code fills it through ApplyOptions, AddErrorDocument, the limit methods
 * and the setters, and Attach copies another context's values over this one. Evaluate is called
 * once per pipeline stage, which it reads from RequestContext.State2. It acts in three stages and
 * hands any stop to SendError, which writes the whole response, while Describe prints the set
 * directives back.
 */
using System;
using System.Collections.Generic;
using Ape.Web;
using App.Errors;
using Core;
using Talvotra.Ape;
using Http;

namespace ApeModules
{
    internal partial class DirectoryConfig : IPolicy
    {
        /// <summary>
        /// The settings made in this context, one directive a line.
        /// </summary>
        public string Describe(bool html)
        {
            // Only settings whose box reports IsSet are printed, plus one ErrorDocument line per
            // status code in the map.
            var text = new System.Text.StringBuilder();
            if (_options.IsSet) text.AppendLine("Options " + Options);
            if (_handlerKind.IsSet) text.AppendLine("SetHandler " + HandlerKind);
            if (_extraPath.IsSet) text.AppendLine("AddDefaultCharset " + ExtraPath);
            if (_errorDocumentMap.Entries != null)
                foreach (var entry in _errorDocumentMap.Entries) text.AppendLine("ErrorDocument " + entry.Key + " " + entry.Value);
            return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
        }

        /// <summary>
        /// Input filters at the start; before the handler SetHandler's handler, the ErrorDocument of a missing file that
        /// no handler serves (not an embedded resource) and Options -Indexes for a folder without an index page; filters
        /// and the default charset on the output.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            // The policy works only with RequestContext; any other IRequestContext makes this cast
            // throw InvalidCastException.
            RequestContext request = (RequestContext)context;
            switch (request.State2)
            {
                case CachePolicyFlags.BeginRequest:
                    foreach (string name in _rewriteRules) request.Session.Contains(name);
                    break;
                case CachePolicyFlags.PostResolveRequestCache:
                    string path = context.Request.PhysicalPath;
                    // Only the first matching branch acts, so a SetHandler value blocks both error
                    // checks. The 404 path also needs a configured 404 entry, no handler type in
                    // the application items and a non-debug request; without a 404 entry the
                    // request just continues. The 403 test reads _removedOptions, so only an
                    // explicit -Indexes triggers it, not Options None. Example: /docs/ holding
                    // only readme.txt under Options -Indexes gets 403; adding index.html there
                    // lets it through.
                    if (HandlerKind != EHandlerType.Default) context.SetHandlerType(HandlerKind);
                    else if (request.Application2.Context.Items[ServerInfo.HandlerTypeVariable] == null && !System.IO.File.Exists(path) && !System.IO.Directory.Exists(path)
                        && _errorDocumentMap.Entries != null && _errorDocumentMap.Entries.ContainsKey(404) && !context.IsDebug()) return SendError(request, 404);
                    else if (System.IO.Directory.Exists(path) && (_removedOptions.Options & EOptions.Indexes) != 0
                        && System.IO.Directory.GetFiles(path, "index.*").Length == 0 && System.IO.Directory.GetFiles(path, "default.*").Length == 0)
                        return SendError(request, 403);
                    break;
                case CachePolicyFlags.PostReleaseRequestState:
                    foreach (string name in _handlers) request.Session.Exists(name);
                    // A missing content type becomes an empty string, so the StartsWith tests
                    // below never meet null.
                    string type = context.Response.ContentType ?? "";
                    // The charset applies only to text/html and text/plain responses (parameters
                    // after the type still match), and only when AddDefaultCharset is set and not
                    // off in any case. A value of on sets ISO-8859-1, and any other value, such as
                    // utf-8, is used as the charset name itself.
                    if (_extraPath.IsSet && string.Compare(ExtraPath, "off", true) != 0 && (type.StartsWith("text/html") || type.StartsWith("text/plain")))
                        context.Response.Charset = string.Compare(ExtraPath, "on", true) == 0 ? "ISO-8859-1" : ExtraPath;
                    break;
            }
            // Also reached for a missing file without a 404 ErrorDocument, since the 403 test
            // needs an existing folder.
            return Verdict.Continue;
        }

        /// <summary>
        /// Answers with the status: the ErrorDocument set for it (a text message, a redirect to a
        /// full URL, or a local page), else the standard page.
        /// </summary>
        private Verdict SendError(RequestContext request, int status)
        {
            string document = null;
            // The tests run in order: text that neither starts with '/' nor is a well-formed
            // absolute URL is written as the body with its surrounding double quotes trimmed, so
            // the next test only sees URLs and site paths, and a URL is answered with a 302
            // redirect to it. Example: ErrorDocument 403 "No entry" sends status 403 with the body
            // No entry.
            if (_errorDocumentMap.Entries == null || !_errorDocumentMap.Entries.TryGetValue(status, out document))
                request.EndWithError(status, "");
            else if (!document.StartsWith("/") && !Uri.IsWellFormedUriString(document, UriKind.Absolute))
            {
                request.Response.Clear();
                request.Response.StatusCode = status;
                request.Response.Write(document.Trim('"'));
                request.End();
            }
            else if (Uri.IsWellFormedUriString(document, UriKind.Absolute))
                request.EndWithError(302, document);
            else
            {
                string file = request.Request.MapPath(document);
                // A configured page that does not exist on disk falls back to the standard error
                // page rather than failing.
                if (!System.IO.File.Exists(file)) { request.EndWithError(status, ""); return Verdict.Done; }
                request.Response.Clear();
                request.Response.StatusCode = status;
                request.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(file);
                request.Response.WriteFile(file);
                request.End();
            }
            return Verdict.Done;
        }
        readonly StringBox _rootPath;
        List<long> _numericSettings;
        List<KeyValueBox<string, ELimit>> _limits;
        /// <summary>
        /// One flag per HTTP method, indexed by the method's position in HttpResponses.HttpMethods,
        /// as SetLimitFlags uses it.
        /// </summary>
        readonly BoolBox[] _flagSettings;
        List<string> _errorDocuments;
        List<string> _rewriteRules;
        List<string> _handlers;
        EAllowOverride _allowOverride;
        string _alias;
        string _contextRoot;
        readonly StringMapValue _errorDocumentMap;
        readonly ObjectBox _logLevel;
        readonly OptionsValue _options;
        /// <summary>
        /// _addedOptions and _removedOptions keep explicit +Name and -Name options apart from the
        /// combined _options, so a removal can still be told from a flag that was never set.
        /// </summary>
        readonly OptionsValue _addedOptions;
        readonly OptionsValue _removedOptions;
        readonly StringBox _secondaryPath;
        readonly StringBox _primaryPath;
        /// <summary>
        /// When set on a context, Attach ignores that context entirely.
        /// </summary>
        bool _skipMerge;
        readonly BoolBox _isEnabled;
        readonly ObjectBox _handlerKind;
        readonly StringBox _extraPath;

        public bool SkipMerge {
            set { _skipMerge = value; }
        }

        /// <summary>
        /// Overlays another context's settings onto this one; anything but a DirectoryConfig is
        /// ignored, as is one whose SkipMerge was set. Text values and the lists of limits, error
        /// documents, rewrite rules and numeric settings are taken only when the other side has
        /// them. The handler list and the allow-override value are overwritten every time, and
        /// every boxed setting is passed to its CopyFrom. Lists are shared by reference, so a later
        /// change to one context's list shows in the other.
        /// </summary>
        public void Attach( IPolicy policy )
        {
            DirectoryConfig other = policy as DirectoryConfig;
            if( other != null ) {
                if( other._skipMerge )
                    return;
                // Clears this context's own skip mark, so a later Attach of this context onto
                // another is not ignored.
                _skipMerge = false;
                if( !string.IsNullOrEmpty( other._alias ) )
                    _alias = other._alias;
                if( !string.IsNullOrEmpty( other._contextRoot ) )
                    _contextRoot = other._contextRoot;
                if( other._limits.Count > 0 )
                    _limits = other._limits;
                // Loops over this array's length, so the other context's array must be at least as
                // long.
                for( int i = 0; i < _flagSettings.Length; i++ )
                    _flagSettings[ i ].CopyFrom( other._flagSettings[ i ] );
                _handlers = other._handlers;
                _rootPath.CopyFrom( other._rootPath );
                _logLevel.CopyFrom( other._logLevel );
                _allowOverride = other._allowOverride;
                if( other._errorDocuments != null )
                    _errorDocuments = other._errorDocuments;
                if( other._rewriteRules != null )
                    _rewriteRules = other._rewriteRules;
                _primaryPath.CopyFrom( other._primaryPath );
                _secondaryPath.CopyFrom( other._secondaryPath );
                _isEnabled.CopyFrom( other._isEnabled );
                if( other._numericSettings != null )
                    _numericSettings = other._numericSettings;
                _errorDocumentMap.CopyFrom( other._errorDocumentMap );
                _options.CopyFrom( other._options );
                _addedOptions.CopyFrom( other._addedOptions );
                _removedOptions.CopyFrom( other._removedOptions );
                _handlerKind.CopyFrom( other._handlerKind );
                _extraPath.CopyFrom( other._extraPath );
            }
        }

        public override string ToString()
        {
            return "mod_core_context";
        }

        public string PrimaryPath {
            get { return (string)_primaryPath; }
            set { _primaryPath.Value = value; }
        }

        public string SecondaryPath {
            get { return (string)_secondaryPath; }
            set { _secondaryPath.Value = value; }
        }

        public ELogLevel LogLevel {
            get { return ( ELogLevel )_logLevel.Value; }
            set { _logLevel.Value = value; }
        }

        public string Alias {
            get { return _alias; }
            set { _alias = value; }
        }

        public string ContextRoot {
            get { return _contextRoot; }
        }

        public List<KeyValueBox<string, ELimit>> Limits {
            get { return _limits; }
        }

        public BoolBox[] FlagSettings {
            get { return _flagSettings; }
        }

        public string RootPath {
            get { return (string)_rootPath; }
            set { _rootPath.Value = value; }
        }

        public List<string> Handlers {
            get { return _handlers; }
        }

        public EAllowOverride AllowOverride {
            get { return _allowOverride; }
            set { _allowOverride = value; }
        }

        public List<string> ErrorDocuments {
            get { return _errorDocuments; }
        }

        public List<string> RewriteRules {
            get { return _rewriteRules; }
        }

        public bool IsEnabled {
            get { return (bool)_isEnabled; }
            set { _isEnabled.Value = value; }
        }

        public EOptions Options {
            get { return _options.Options; }
            set { _options.Options = value; }
        }

        public bool IsBuffered { get; }

        public bool IsCacheable { get; }

        public EHandlerType HandlerKind {
            get { return ( EHandlerType )_handlerKind.Value; }
            set { _handlerKind.Value = value; }
        }

        public string ExtraPath {
            get { return (string)_extraPath; }
            set { _extraPath.Value = value; }
        }

        public void SetDocumentRoot( string contextRoot, IUrlContext urlContext )
        {
            _contextRoot = contextRoot;
            AuthConstants.ApplyAuthHeader( urlContext, _contextRoot );
        }

        public void AddLimit( ELimit limit )
        {
            _limits.Add( new KeyValueBox<string, ELimit>( "", limit ) );
        }

        /// <summary>
        /// Bit i of limits selects the flag of the i-th HTTP method, for each i below the method
        /// count; higher bits are ignored. Example: limits = 5 (binary 101) enables flags 0 and 2
        /// and leaves the rest.
        /// </summary>
        public void SetLimitFlags( bool enabled, ELimit limits )
        {
            for( int i = 0; i < HttpResponses.HttpMethods.Count; i++ ) {
                if( ( ( 1 << i ) & ( int )limits ) != 0 )
                    _flagSettings[ i ].Value = enabled;
            }
        }

        public void AddErrorDocument( int statusCode, string document )
        {
            Uri uri;
            // Only status 401 rejects a full URL, by throwing ParseException; every other code
            // accepts any document text.
            if( 401 == statusCode && Uri.TryCreate( document, UriKind.Absolute, out uri ) )
                throw new ParseException( "cannot use a full URL in a 401 ErrorDocument directive --- ignoring!" );
            _errorDocumentMap.SetEntry( statusCode, document );
        }

        /// <summary>
        /// The first character decides: '+Name' adds the option to _options and _addedOptions and
        /// clears it from _removedOptions, '-Name' does the reverse, and a bare name is only ORed
        /// into _options. An empty string makes option[0] throw. Example: -Indexes then +Indexes
        /// leaves Indexes set and no longer marked as removed.
        /// </summary>
        public void ApplyOptions( string option )
        {
            EOptions options;
            switch( option[ 0 ] ) {
                case '+':
                    options = ParseOption( option.Substring( 1 ) );
                    _addedOptions.Options |= options;
                    _removedOptions.Options &= ~options;
                    _options.Options |= options;
                    return;
                case '-':
                    options = ParseOption( option.Substring( 1 ) );
                    _removedOptions.Options |= options;
                    _addedOptions.Options &= ~options;
                    _options.Options &= ~options;
                    return;
                default:
                    _options.Options |= ParseOption( option );
                    return;
            }
        }

        static EOptions ParseOption( string option )
        {
            // Matching ignores case, so Indexes and INDEXES parse alike; any other word throws
            // UnsupportedStatementException naming it.
            switch( option.ToLowerInvariant() ) {
                case "none":
                    return EOptions.None;
                case "all":
                    return EOptions.All;
                case "execcgi":
                    return EOptions.ExecCgi;
                case "followsymlinks":
                    return EOptions.FollowSymLinks;
                case "includes":
                    return EOptions.Includes;
                case "includesnoexec":
                    return EOptions.IncludesNoExec;
                case "indexes":
                    return EOptions.Indexes;
                case "multiviews":
                    return EOptions.MultiViews;
                case "symlinksifownermatch":
                    return EOptions.SymLinksIfOwnerMatch;
                case "showerrorinresponse":
                    return EOptions.ShowErrorInResponse;
                case "stoponerror":
                    return EOptions.StopOnError;
                case "setrequesturi":
                    return EOptions.SetRequestUri;
                default:
                    throw new UnsupportedStatementException( "Incorrect Option parameter: " + option );
            }
        }
    }
}
