/*
 * Declares the rule set for a single directive, AuthDefaultAuthoritative, and applies it to
 * per-directory settings. CreateConfig makes a fresh AuthDefaultSettings for each context, and
 * ApplyDirective later receives that object as the handler and writes the parsed on/off value into
 * it. The other properties only expose fixed identity data: the directive table, module
 * identifier, source path and priority.
 */
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Modules
{
    internal class AuthDefaultModule : Core.IRuleSet
    {
        public static readonly string ModuleIdentifier = "authn_default_module";

        /// <summary>
        /// The only directive this module accepts, permitted in directory and .htaccess scope when
        /// AuthConfig overrides are allowed.
        /// </summary>
        private readonly Core.ApeOption[] directives = new Core.ApeOption[]
        {
            new Core.ApeOption("AuthDefaultAuthoritative", Core.ContentCategory.Take1, Core.FileAccessFlags.Directory | Core.FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Sets whether authentication is passed to lower level modules")
        };

        private readonly string sourceFile = "modules/mod_authn_default.c";

        private Core.CachePolicyFlags priority = Core.CachePolicyFlags.Base;

        public AuthDefaultModule()
        {
        }

        public Core.ApeOption[] Directives
        {
            get
            {
                return directives;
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
                return sourceFile;
            }
        }

        public Core.CachePolicyFlags Priority
        {
            get
            {
                return priority;
            }
        }

        public override string ToString()
        {
            return ModuleIdentifier;
        }

        public Core.IPolicy CreateConfig(Core.IUrlContext context)
        {
            return new AuthDefaultSettings();
        }

        public bool ApplyDirective(Core.IUrlContext context, Core.IPolicy handler, string name, List<string> args, ELimit limit)
        {
            AuthDefaultSettings settings = handler as AuthDefaultSettings;
            switch (name)
            {
                // Only the all-lower-case directive name matches here; any other spelling falls
                // through to false.
                case "authdefaultauthoritative":
                    // args must hold at least one value, and its case is ignored, so On, ON and on
                    // all set the flag; any other word returns false and leaves the settings
                    // untouched.
                    switch (args[0].ToLowerInvariant())
                    {
                        case "on":
                            settings.Authoritative = true;
                            return true;
                        case "off":
                            settings.Authoritative = false;
                            return true;
                    }
                    return false;
            }
            return false;
        }
    }
}
