/*
 * Parses DirectoryIndex and DirectorySlash into the DirectoryConfig2 that Build creates for each
 * URL context. DirectoryConfig2 then acts on those values for each request.
 */
using Core;
using Talvotra.Ape;

namespace ApeModules
{
    sealed class DirModuleNames : LoggerBase, IRuleSet
    {
        /// <summary>
        /// DirectoryIndex names...; DirectorySlash On|Off.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            DirectoryConfig2 config = (DirectoryConfig2)policy;
            // Every directive needs at least one argument, so an empty list is rejected before the
            // directive name is checked.
            if (arguments.Count == 0) return false;
            switch (directive)
            {
                case DirectoryIndexDirective:
                    // Names are appended, so several DirectoryIndex lines add up in order.
                    config.Entries.AddRange(arguments);
                    return true;
                case DirectorySlashDirective:
                    // Anything other than "on" in any case turns the option off and still counts
                    // as handled; for example, "yes" yields Off.
                    config.AllowDirectoryListing = string.Equals(arguments[0], "on", System.StringComparison.OrdinalIgnoreCase);
                    return true;
            }
            return false;
        }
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
                return "modules/mod_dir.c";
            }
        }

        public CachePolicyFlags Kind
        {
            get
            {
                // Reported as Realtime, whereas the auth module reports Other.
                return CachePolicyFlags.Realtime;
            }
        }

        public IPolicy Build( IUrlContext urlContext )
        {
            return new DirectoryConfig2();
        }

        /// <exclude/> 
        public override string ToString()
        {
            return ModuleIdentifier;
        }

        internal static readonly string ModuleIdentifier = "dir_module";

        /// <summary>
        /// These lowercase names serve both as the switch labels above and as the option names in
        /// the table below.
        /// </summary>
        internal const string DirectoryIndexDirective = "directoryindex";
        internal const string DirectorySlashDirective = "directoryslash";

        private readonly ApeOption[] _supportedDirectives = new ApeOption[] {
            new ApeOption(DirectoryIndexDirective, ContentCategory.List, FileAccessFlags.All, EAllowOverride.FileInfo, "Lists resources to be looked for upon directory request"),
            new ApeOption(DirectorySlashDirective, ContentCategory.OnOff, FileAccessFlags.All, EAllowOverride.FileInfo, "Enables/disables trailing slash redirects")
        };

    }
}
