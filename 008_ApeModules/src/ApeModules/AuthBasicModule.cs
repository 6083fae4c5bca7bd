/*
 * Parses the AuthBasicProvider and AuthBasicAuthoritative directives into the AuthBasicConfig that
 * Build creates for each URL context. It also holds the constants that the config uses to
 * recognise and answer Basic credentials.
 */
using System;
using Core;
using Talvotra.Ape;

namespace ApeModules
{
    class AuthBasicModule : IRuleSet
    {
        /// <summary>
        /// AuthBasicProvider takes provider names (file, dbd); AuthBasicAuthoritative On or Off.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // The policy must be the AuthBasicConfig returned by Build; any other type makes the
            // cast throw.
            AuthBasicConfig config = (AuthBasicConfig)policy;
            switch (directive)
            {
                // The case labels are lowercase, so only a lowercase directive string matches
                // either one.
                case "authbasicprovider":
                    foreach (string provider in arguments)
                    {
                        // The first name missing from AuthConstants.AuthValueMap rejects the
                        // directive, but names earlier on the same line have already been added.
                        if (!AuthConstants.AuthValueMap.ContainsKey(provider)) return false;
                        config.AddProvider(provider);
                    }
                    return true;
                case "authbasicauthoritative":
                    // Only the first argument is read. "ON" and "Off" are accepted, and any other
                    // word returns false, leaving the flag unchanged.
                    switch (arguments[0].ToLowerInvariant())
                    {
                        case "on": config.IsEnabled = true; return true;
                        case "off": config.IsEnabled = false; return true;
                    }
                    return false;
            }
            return false;
        }
        /// <summary>
        /// AuthBasicConfig splits the decoded credentials at the first occurrence of this
        /// character.
        /// </summary>
        public const char CredentialSeparator = ':';

        public ApeOption[] Directives
        {
            get
            {
                return _supportedDirectives;
            }
        }

        public string ModuleName
        {
            get
            {
                return ModuleIdentifier;
            }
        }

        public string SourceFile
        {
            get
            {
                return _sourceFile;
            }
        }

        public CachePolicyFlags Kind
        {
            get
            {
                return CachePolicyFlags.Other;
            }
        }

        /// <exclude/> 
        public override string ToString()
        {
            return ModuleIdentifier;
        }

        public IPolicy Build( IUrlContext urlContext )
        {
            return new AuthBasicConfig();
        }

        private readonly string _sourceFile = "modules/auth_basic.c";

        /// <summary>
        /// AuthBasicProvider takes a list of values, while AuthBasicAuthoritative takes a single
        /// one; both are allowed under the AuthConfig override class.
        /// </summary>
        private readonly ApeOption[] _supportedDirectives = new ApeOption[] {
         new ApeOption( "AuthBasicProvider", ContentCategory.List, FileAccessFlags.All, EAllowOverride.AuthConfig, "Sets the authentication provider(s) for this location"),
         new ApeOption( "AuthBasicAuthoritative", ContentCategory.Single, FileAccessFlags.All, EAllowOverride.AuthConfig, "Sets whether authorization and authentication are passed to lower level modules")
     };

        /// <exclude/> 
        public static readonly string BasicScheme = "Basic";

        /// <exclude/> 
        public static readonly string ModuleIdentifier = "auth_basic_module";

        /// <exclude/> 
        public static readonly string SchemeKeyword = "basic";

    }
}
