/*
 * Loads an AuthUserFile into a CredentialStore for lookup by user and realm. Build hands out an
 * empty store, HandleDirective fills it from the named file and marks it enabled, and the store
 * then serves lookups keyed as "user:realm".
 */
using System.Web;
using Core;

namespace ApeModules
{
    internal class AuthnFileModule : IRuleSet
    {
        /// <summary>
        /// AuthUserFile: reads an htpasswd (user:hash) or htdigest (user:realm:hash) file; the
        /// lines are kept under "user:" and "user:realm".
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // Any other directive returns false so it is left to other rule sets; the policy must
            // be a CredentialStore, or the cast throws.
            if (directive != "authuserfile") return false;
            CredentialStore store = (CredentialStore)policy;
            // A new map replaces the old one, so a second AuthUserFile in the same scope drops the
            // first file's entries.
            store.credentials = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string line in System.IO.File.ReadAllLines(context.Resolve(arguments[0])))
            {
                int first = line.IndexOf(Separator), last = line.LastIndexOf(Separator);
                // Lines with no separator, with one in the first position, or starting with "#"
                // are skipped.
                if (first <= 0 || line.StartsWith("#")) continue;
                // With one separator the key keeps it: "alice:h" stores "h" under "alice:", the
                // key TryMatch builds for an empty realm; "alice:R:h" stores "h" under "alice:R".
                store.credentials[first == last ? line.Substring(0, first + 1) : line.Substring(0, last)] = line.Substring(last + 1).Trim();
            }
            store.IsEnabled = true;
            return true;
        }
        public static readonly string ModuleKey = "authn_file_module";
        public static readonly string FileKind = "file";
		public const char Separator = ':';

        ApeOption[] parameters = {
            new ApeOption("AuthUserFile", ContentCategory.TakeOneArgument, FileAccessFlags.DirectoryAny, Talvotra.Ape.EAllowOverride.AuthConfig,
                "A file containing authentication user ids and passwords"),
        };
        public ApeOption[] Directives
        {
            get
            {
                return parameters;
            }
        }

        public string ModuleName
        {
            get
            {
                return "authn_file_module";
            }
        }

        string kind = "modules/mod_authn_file.c";
        public string SourceFile
        {
            get
            {
                return kind;
            }
        }

        CachePolicyFlags authenticationHandler;
        public CachePolicyFlags Kind
        {
            get
            {
                return this.authenticationHandler;
            }
        }

        ILogger logger;

        public IPolicy Build(IUrlContext ctx)
        {
            var rs = new CredentialStore();
            return rs;
        }

        public override string ToString()
        {
            return ModuleKey;
        }
    }
}
