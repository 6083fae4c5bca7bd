using System.Collections.Generic;
using f;
using Talvotra.Ape;

namespace Modules
{
    internal class AuthDefaultModule : HotlinkModuleBase
    {
        public static readonly string ModuleIdentifier = "authn_default_module";

        private readonly DirectiveInfo[] directives = new DirectiveInfo[]
        {
            new DirectiveInfo("AuthDefaultAuthoritative", DirectiveType.Take1, DirectiveScope.Directory | DirectiveScope.Htaccess, EAllowOverride.AuthConfig, "Sets whether authentication is passed to lower level modules")
        };

        private readonly string sourceFile = "modules/mod_authn_default.c";

        private ModuleCategory priority = ModuleCategory.Base;

        public AuthDefaultModule()
        {
        }

        public DirectiveInfo[] Directives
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

        public ModuleCategory Priority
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

        public IHandler CreateConfig(HttpContextInfo context)
        {
            return new AuthDefaultSettings();
        }

        public bool ApplyDirective(HttpContextInfo context, IHandler handler, string name, List<string> args, ELimit limit)
        {
            AuthDefaultSettings settings = handler as AuthDefaultSettings;
            switch (name)
            {
                case "authdefaultauthoritative":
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
