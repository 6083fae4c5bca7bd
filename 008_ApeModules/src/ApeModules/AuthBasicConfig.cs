/*
 * Holds the Basic authentication settings for one location, which are a list of provider names and
 * an authoritative flag, and applies them to each request. Evaluate decodes the Authorization
 * header into a user and a password. It has AuthConstants.CheckPassword test them against
 * GetProviders(). Then it either stores the user in ContextItems or returns
 * AuthConstants.Unauthorized. Challenge supplies the realm header that goes with a 401. Attach
 * merges another AuthBasicConfig into this one by copying its flag and appending its providers.
 */
using System.Collections.Generic;
using Core;
using Http;

namespace ApeModules
{
    class AuthBasicConfig : IPolicy, IModule
    {
        public string Describe(bool html)
        {
            return "AuthBasicProvider " + string.Join(" ", _providers.ToArray()) + System.Environment.NewLine
                + "AuthBasicAuthoritative " + (IsEnabled ? "On" : "Off") + System.Environment.NewLine;
        }

        /// <summary>
        /// With AuthType Basic and requirements in force: 401 with the challenge until the
        /// Authorization header holds a user and password that a provider accepts; the user is
        /// then kept for the authorization modules. Non-authoritative, an unknown user is let on.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            // The check applies only when the loaded module's ContextRoot equals "basic", ignoring
            // case, and AuthConstants.IsAuthRequired agrees; otherwise the request passes
            // untouched.
            if (string.Compare(request.Primary.LoadedModule.ContextRoot, AuthBasicModule.SchemeKeyword, true) != 0
                || !AuthConstants.IsAuthRequired(request)) return Verdict.Continue;
            string header = context.Request.Headers[AuthConstants.AuthorizationHeader];
            string credentials = null;
            if (header != null && header.StartsWith(AuthBasicModule.BasicScheme + " ", System.StringComparison.OrdinalIgnoreCase))
            {
                // Substring(6) skips the five letters of "Basic" plus the space matched above. For
                // example, "Basic dTpw" decodes to "u:p". Bad base64 leaves credentials null,
                // which ends as 401.
                try { credentials = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(header.Substring(6).Trim())); }
                catch (System.FormatException) { }
            }
            // The split is at the first colon only, so "u:a:b" gives user "u" and password "a:b".
            // A missing header or a missing colon both yield 401.
            int separator = credentials == null ? -1 : credentials.IndexOf(AuthBasicModule.CredentialSeparator);
            if (separator < 0) return AuthConstants.Unauthorized(request);
            string user = credentials.Substring(0, separator);
            // The result has three states: true means accepted, false means the password does not
            // match, and null means the user was not found, as the log text below shows.
            bool? valid = AuthConstants.CheckPassword(request, GetProviders(), user, credentials.Substring(separator + 1));
            if (valid == true)
            {
                request.ContextItems[AuthConstants.AuthUsernameKey] = user;
                return Verdict.Continue;
            }
            // When the flag is off, an unknown user falls through with no username stored; a
            // password mismatch is refused either way.
            if (valid == null && !IsEnabled) return Verdict.Continue;
            context.Log(Talvotra.Ape.ELogLevel.Error, this, valid == null ? "user {0} not found: {1}" : "user {0}: authentication failure for \"{1}\": Password Mismatch",
                user, context.Request.RawUrl);
            request.ContextItems[AuthConstants.AuthFailedUsernameKey] = user;
            return AuthConstants.Unauthorized(request);
        }

        public void Challenge(Ape.Web.RequestContext request)
        {
            request.Response.AddHeader(AuthConstants.AuthenticateHeader, AuthBasicModule.BasicScheme + " realm=\"" + request.Primary.LoadedModule.Alias + "\"");
        }
        public bool IsEnabled
        {
            get
            {
                return _authoritative;
            }
            set
            {
                _authoritative.Value = value;
            }
        }

        public void AddProvider(string provider)
        {
            _providers.Add(provider);
        }

        public List<string> GetProviders()
        {
            // The first call on an empty list adds "file" permanently, so any provider added
            // afterwards comes after it.
            if (_providers.Count == 0)
                _providers.Add(DefaultProvider);
            return _providers;
        }


        /// <exclude/> 
        public override string ToString()
        {
            return AuthBasicModule.ModuleIdentifier;
        }

        /// <exclude/> 
        public void Attach(IPolicy other)
        {
            AuthBasicConfig ctx = other as AuthBasicConfig;
            if (null == ctx)
                return;

            // A policy of another type is ignored. Providers are appended without de-duplication,
            // so merging twice repeats names.
            _authoritative.CopyFrom(ctx._authoritative);
            _providers.AddRange(ctx._providers);
        }

        /// <summary>
        /// Authoritative by default.
        /// </summary>
        private readonly BoolBox _authoritative = new BoolBox(true);
        private readonly List<string> _providers = new List<string>();

        /// <exclude/> 
        public static readonly string DefaultProvider = "file";
    }
}
