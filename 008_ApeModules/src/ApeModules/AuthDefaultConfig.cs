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
        // Not in the first commit: written with the module.
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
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
