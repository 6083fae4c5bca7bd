/*
 * Registers the AuthzUserAuthoritative directive and builds per-scope Configuration policies that
 * decide access from Require lines. The host gets a Configuration from Build and passes each
 * parsed directive to HandleDirective together with that object. Attach can pull a parent scope's
 * setting into a Configuration, and Evaluate runs on each request. Evaluate reads the
 * authenticated user and the Require lines through AuthConstants, then grants with Done, returns
 * Continue, or refuses with the Unauthorized verdict.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Core;
using Talvotra.Ape;
using Http;

namespace ApeModules
{
    class AuthzUserModule : IRuleSet
    {
        private const CachePolicyFlags DefaultFlags = (CachePolicyFlags)8;

        private static readonly String RequireUser = "user";
        private static readonly String RequireValidUser = "valid-user";

        public static String DefaultName = "authz_user_module";

        private readonly String sourceFile;

        /// <summary>
        /// The one directive is allowed in directory, location and .htaccess scopes under
        /// AuthConfig; HandleDirective matches it by its lowercase name.
        /// </summary>
        private readonly ApeOption[] directives = new ApeOption[]
        {
            new ApeOption("AuthzUserAuthoritative", ContentCategory.Take1, FileAccessFlags.Directory | FileAccessFlags.Location | FileAccessFlags.Htaccess, EAllowOverride.AuthConfig, "Sets whether authorization will be passed on to lower level modules"),
        };

        public ApeOption[] Directives
        {
            get { return this.directives; }
        }

        public String ModuleName
        {
            get { return AuthzUserModule.DefaultName; }
        }

        public String SourceFile
        {
            get { return this.sourceFile; }
        }

        public CachePolicyFlags Kind
        {
            get { return DefaultFlags; }
        }

        public AuthzUserModule()
        {
            this.sourceFile = "modules/mod_authz_user.c";
        }

        public override String ToString()
        {
            return this.ModuleName;
        }

        public IPolicy Build(IUrlContext context)
        {
            return new Configuration();
        }

        /// <summary>
        /// Only On or Off, in any letter case, are accepted; any other value or directive name
        /// returns false and leaves the setting as it was. The as-cast gives null for a policy of
        /// another type, and the assignment then throws NullReferenceException.
        /// </summary>
        public Boolean HandleDirective(IUrlContext context, IPolicy configurationLocal, String directiveName, List<String> arguments, ELimit limit)
        {
            Configuration local = configurationLocal as Configuration;

            switch (directiveName)
            {
                case "authzuserauthoritative":
                    switch (arguments[0].ToLowerInvariant())
                    {
                        case "on":
                            local.Authoritative = true;
                            return true;
                        case "off":
                            local.Authoritative = false;
                            return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Holds one flag per scope, and Authoritative starts as true from the BoolBox initializer.
        /// </summary>
        internal class Configuration : IPolicy
        {
            /// <summary>
            /// Require valid-user, or Require user naming the authenticated user, grants access;
            /// when Require user lines name others and the module is authoritative, 401.
            /// </summary>
            public Core.Verdict Evaluate(Core.IRequestContext context)
            {
                Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
                string user = AuthConstants.GetUser(request);
                // With no authenticated user the Require lines are not read at all.
                if (user == null) return Verdict.Continue;
                bool required = false;
                // Lines are taken in order and the first grant wins, so a valid-user line anywhere
                // before a failing check ends the loop with Done.
                foreach (string line in AuthConstants.Requires(request))
                {
                    List<string> words = new List<string>(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                    if (words.Count == 0) continue;
                    if (words[0].Equals(RequireValidUser, StringComparison.OrdinalIgnoreCase)) return Verdict.Done;
                    if (!words[0].Equals(RequireUser, StringComparison.OrdinalIgnoreCase)) continue;
                    required = true;
                    // IndexOf with start 1 skips the keyword and compares names exactly and
                    // case-sensitively: for "Require user alice bob" and user bob the words are
                    // [user, alice, bob], IndexOf returns 2 and access is granted, while user Bob
                    // is not found.
                    if (words.IndexOf(user, 1) > 0) return Verdict.Done;
                }
                // Refusal needs both a user line that did not name the user and Authoritative on;
                // lines such as "Require group x" alone leave required false and return Continue.
                if (!required || !Authoritative) return Verdict.Continue;
                context.Log(ELogLevel.Error, this, "access to {0} failed, reason: user '{1}' does not meet 'require'ments for user/valid-user to be allowed access", context.Request.RawUrl, user);
                return AuthConstants.Unauthorized(request);
            }
            public Boolean Authoritative
            {
                get { return this.authoritative.Value; }
                set { this.authoritative.Value = value; }
            }

            public override String ToString()
            {
                return AuthzUserModule.DefaultName;
            }

            /// <summary>
            /// A source of another type is ignored; otherwise its flag comes in through
            /// BoolBox.CopyFrom.
            /// </summary>
            public void Attach(IPolicy source)
            {
                Configuration s = source as Configuration;
                if (null == s)
                {
                    return;
                }

                this.authoritative.CopyFrom(s.authoritative);
            }

            /// <summary>
            /// Produces one line such as "AuthzUserAuthoritative On" followed by a newline.
            /// </summary>
            public String Describe(Boolean includeSecuritySensitive)
            {
                StringBuilder b = new StringBuilder();
                b.AppendFormat("AuthzUserAuthoritative {0}", this.Authoritative ? "On" : "Off");
                b.AppendLine();

                return b.ToString();
            }

            private BoolBox authoritative = new BoolBox(true);
        }
    }
}
