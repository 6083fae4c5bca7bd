/*
 * Declares the rule set for two SQL-query directives, one to look up a user's password and one to
 * look up the hash for a user and realm. CreateConfig produces a DbdAuthenticator, and
 * ApplyDirective casts the handler it receives back to that type and stores the first argument in
 * the matching query property. Priority is fixed at Extension, and the directive table is static,
 * so every instance shares it.
 */
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace Modules
{
    internal class DbdAuthModule : Core.IRuleSet
    {
        public static readonly string ModuleIdentifier = "authn_dbd_module";

        public static readonly string ModuleKeyword = "dbd";

        public static readonly string SourceFilePath = "modules/mod_authn_dbd.c";

        private static readonly Core.ApeOption[] directives = new Core.ApeOption[]
        {
            new Core.ApeOption("AuthDBDUserPWQuery", Core.ContentCategory.Take1, Core.FileAccessFlags.Directory | Core.FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Contains SQL query to look up the password for the user"),
            new Core.ApeOption("AuthDBDUserRealmQuery", Core.ContentCategory.Take1, Core.FileAccessFlags.Directory | Core.FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Contains SQL query to look up the password hash for the user and realm")
        };

        public DbdAuthModule()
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
                return SourceFilePath;
            }
        }

        public Core.CachePolicyFlags Priority
        {
            get
            {
                return Core.CachePolicyFlags.Extension;
            }
        }

        public Core.IPolicy CreateConfig(Core.IUrlContext context)
        {
            return new DbdAuthenticator();
        }

        public bool ApplyDirective(Core.IUrlContext context, Core.IPolicy handler, string name, List<string> args, ELimit limit)
        {
            // A direct cast, so a handler of any other type throws InvalidCastException instead of
            // being skipped as in the as-based modules.
            DbdAuthenticator settings = (DbdAuthenticator)handler;
            // A null name is rejected before args is indexed.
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
