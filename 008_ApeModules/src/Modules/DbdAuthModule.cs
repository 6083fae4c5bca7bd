using System.Collections.Generic;
using f;
using Talvotra.Ape;

namespace Modules
{
    internal class DbdAuthModule : HotlinkModuleBase
    {
        public static readonly string ModuleIdentifier = "authn_dbd_module";

        public static readonly string ModuleKeyword = "dbd";

        public static readonly string SourceFilePath = "modules/mod_authn_dbd.c";

        private static readonly DirectiveInfo[] directives = new DirectiveInfo[]
        {
            new DirectiveInfo("AuthDBDUserPWQuery", DirectiveType.Take1, DirectiveScope.Directory | DirectiveScope.Htaccess, EAllowOverride.AuthConfig, "Contains SQL query to look up the password for the user"),
            new DirectiveInfo("AuthDBDUserRealmQuery", DirectiveType.Take1, DirectiveScope.Directory | DirectiveScope.Htaccess, EAllowOverride.AuthConfig, "Contains SQL query to look up the password hash for the user and realm")
        };

        public DbdAuthModule()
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
                return SourceFilePath;
            }
        }

        public ModuleCategory Priority
        {
            get
            {
                return ModuleCategory.Extension;
            }
        }

        public IHandler CreateConfig(HttpContextInfo context)
        {
            return new DbdAuthenticator();
        }

        public bool ApplyDirective(HttpContextInfo context, IHandler handler, string name, List<string> args, ELimit limit)
        {
            DbdAuthenticator settings = (DbdAuthenticator)handler;
            if (name == null)
            {
                return false;
            }
            if (name == "")
            {
                settings.UserPasswordQuery = args[0];
                return true;
            }
            if (name == "")
            {
                settings.UserRealmQuery = args[0];
                return true;
            }
            return false;
        }
    }
}
