using System;
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace ApeModules
{
    /// <summary>
    /// authentication default module
    /// </summary>
    internal class AuthDefaultModule : IRuleSet
    {
        #region public

        /// <summary>
        /// module identifier
        /// </summary>
        public static readonly string ModuleIdentifier = "authn_default_module";

        /// <summary>
        /// gets values for this handler, should not return null
        /// </summary>
        public ApeOption[] Directives
        {
            get
            {
                return m_VariableValues;
            }
        }

        /// <summary>
        /// gets handler base name
        /// </summary>
        public string ModuleName
        {
            get
            {
                return AuthDefaultModule.ModuleIdentifier;
            }
        }

        /// <summary>
        /// gets module source file name
        /// </summary>
        public string SourceFile
        {
            get
            {
                return fileNameField;
            }
        }

        /// <summary>
        /// gets handler hierarchy level
        /// </summary>
        public CachePolicyFlags Kind
        {
            get
            {
                return hierarchyLevelField;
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
        /// creates empty cache entry
        /// </summary>
        /// <param name='_calc'>calc object</param>
        public IPolicy Build( IUrlContext _calc )
        {
            return new AuthDefaultConfig();
        }

        /// <summary>
        /// processes directive
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <param name='_cacheEntry'>entry to use</param>
        /// <param name='_variableName'>variable name</param>
        /// <param name='_variableValues'>variable values array</param>
        /// <param name='_limitSpec'>LimitSpecification</param>
        /// <returns>whether directive was successfully processed</returns>
        public bool HandleDirective( IUrlContext _calc, IPolicy _cacheEntry, string _variableName, List<string> _variableValues, ELimit _limitSpec )
        {
            // When _cacheEntry is not an AuthDefaultConfig this becomes null, and a matching
            // directive would then throw.
            AuthDefaultConfig cacheEntry = _cacheEntry as AuthDefaultConfig;

            // Names are matched in lower case only, while the declared option is spelled
            // "AuthDefaultAuthoritative", so the caller must lower-case names before dispatching.
            switch( _variableName )
            {
                case "authdefaultauthoritative":
                {
                    // Only the first value is read, and case is ignored; an empty list throws.
                    switch( _variableValues[0].ToLowerInvariant() )
                    {
                        case "on":
                        {
                            cacheEntry.AuthoritativeEnabled = true;
                            return true;
                        }
                        case "off":
                        {
                            cacheEntry.AuthoritativeEnabled = false;
                            return true;
                        }
                        default:
                        {
                            // Any value other than on or off is rejected without changing the
                            // entry.
                            return false;
                        }
                    }
                }
            }

            // Unknown directive names are rejected as well, so the caller can tell that this
            // module did not handle them.
            return false;
        }

        #endregion //public

        #region nonpublic

        /// <summary>
        /// variables supported by <code>this</code> handler
        /// </summary>
        private readonly ApeOption[] m_VariableValues = new ApeOption[]
        {
            new ApeOption( "AuthDefaultAuthoritative", ContentCategory.Single, FileAccessFlags.FromOneToTwo, EAllowOverride.Indirectory, "Sets whether authentication is passed to lower level modules" ),
        };

        /// <summary>
        /// module file name
        /// </summary>
        private readonly string fileNameField = "modules/mod_authn_default.c";

        /// <summary>
        /// handler level
        /// </summary>
        private CachePolicyFlags hierarchyLevelField = CachePolicyFlags.AuthenticationModule;

        #endregion //nonpublic
    }
}
