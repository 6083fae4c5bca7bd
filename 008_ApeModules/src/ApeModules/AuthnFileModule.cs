using System.Web;
using Core;

namespace ApeModules
{
    /// <summary>
    /// Module entry for file-based authentication; Build hands out a fresh CredentialStore each
    /// call, so no credentials are shared between built policies.
    /// </summary>
    internal class AuthnFileModule : IRuleSet
    {
        // Not in the first commit: written with the module.
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) { throw new System.NotImplementedException(); }
        public static readonly string ModuleKey = "authn_file_module";
        public static readonly string FileKind = "file";
		public const char Separator = ':';

        ApeOption[] parameters;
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
                // Same text as ModuleKey; keep the two in step if either changes.
                return "authn_file_module";
            }
        }

        string kind;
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
            // The store starts with an empty credential map, so every lookup reports NotFound
            // until entries are added.
            var rs = new CredentialStore();
            return rs;
        }

        public override string ToString()
        {
            return ModuleKey;
        }
    }
}
