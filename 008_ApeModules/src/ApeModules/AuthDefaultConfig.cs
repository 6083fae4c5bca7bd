using System.Text;
using Core;
using Http;

namespace ApeModules
{
    /// <summary>
    /// authentication default module cache entry
    /// </summary>
    internal partial class AuthDefaultConfig : IPolicy
    {
        /// <summary>
        /// Reached with an AuthType, requirements in force and no user that an authentication
        /// module accepted: 401 when authoritative.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            if (!AuthoritativeEnabled || string.IsNullOrEmpty(request.Primary.LoadedModule.ContextRoot)
                || !AuthConstants.IsAuthRequired(request) || AuthConstants.GetUser(request) != null) return Verdict.Continue;
            context.Log(Talvotra.Ape.ELogLevel.Error, this, "access to {0} failed, reason: verification of user id '{1}' not configured",
                context.Request.RawUrl, AuthConstants.GetUser(request));
            return AuthConstants.Unauthorized(request);
        }
        #region public

        /// <summary>
        /// AuthDefaultAuthoritative value
        /// </summary>
        public bool AuthoritativeEnabled
        {
            get
            {
                // Defaults to true, so authentication is authoritative unless "Off" is configured.
                return authDefaultAuthoritative.Value;
            }

            set
            {
                authDefaultAuthoritative.Value = value;
            }
        }

        /// <summary>
        /// gets string representation of the object
        /// </summary>
        public override string ToString()
        {
            return AuthDefaultModule.ModuleIdentifier;
        }

        /// <summary>
        /// makes copy of the entry
        /// </summary>
        /// <param name='_settingBase'>setting base value</param>
        public void Attach( IPolicy _settingBase )
        {
            // A source of any other type leaves the current value unchanged.
            AuthDefaultConfig settingCache = _settingBase as AuthDefaultConfig;

            if( settingCache == null )
            {
                return;
            }

            authDefaultAuthoritative.CopyFrom( settingCache.authDefaultAuthoritative );
        }

        /// <summary>
        /// generates documentation
        /// </summary>
        public string Describe( bool withDefault )
        {
            StringBuilder result = new StringBuilder();

            // Booleans are written back in directive syntax, so the output can be read again by
            // ProcessDirective.
            result.AppendFormat( "AuthDefaultAuthoritative {0}", authDefaultAuthoritative.Value ? "On" : "Off" );
            result.AppendLine();

            return result.ToString();
        }

        #endregion //public

        #region nonpublic

        /// <summary>
        /// AuthDefaultAuthoritative value
        /// </summary>
        private BoolBox authDefaultAuthoritative = new BoolBox( true );
        #endregion //nonpublic
    }
}
