/*
 * Registers the AuthGroupFile directive and turns it into per-location group tables. Build gives
 * each location an empty GroupFileConfig. HandleDirective later receives that policy, resolves the
 * file path and loads every group line into it. GroupFileConfig.Evaluate then checks the table at
 * the authorize stage that Kind reports.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace ApeModules
{
    internal class AuthzGroupFileModule : IRuleSet
    {
        /// <summary>
        /// AuthGroupFile: reads "group: user user ..." lines.
        /// </summary>
        public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
        {
            // Only the exact lowercase name is accepted. Any other directive returns false and is
            // left unhandled here.
            if (directive != "authgroupfile") return false;
            // The cast requires the policy passed in to be a GroupFileConfig, the type Build
            // returns.
            GroupFileConfig config = (GroupFileConfig)policy;
            config.GroupFilePath = context.Resolve(arguments[0]);
            config.Groups = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            // Reads the whole file at once, so a missing or unreadable file throws out of this
            // method. A group name that appears twice keeps only its last line.
            foreach (string line in File.ReadAllLines(config.GroupFilePath))
            {
                int separator = line.IndexOf(GroupSeparator);
                // Skips lines with no colon, lines that start with a colon (separator 0) and lines
                // whose first character is '#'.
                if (separator <= 0 || line.StartsWith("#")) continue;
                // Example: "admins: u1 u2\tu3" stores key "admins" with members u1, u2 and u3.
                // Runs of spaces or tabs yield no empty entries.
                config.Groups[line.Substring(0, separator).Trim()] = new System.Collections.Generic.List<string>(
                    line.Substring(separator + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            // GroupFileConfig.Attach merges from a parent only when that parent's flag is false,
            // so this line makes this config a merge source for children.
            config.EnableGroupCheck = false;
            return true;
        }
        const CachePolicyFlags Feature = CachePolicyFlags.AuthorizeRequest;

        public ApeOption[] Directives { get { return m_DirectivesInfo; } }
        public string ModuleName { get { return DefaultModuleName; } }
        public String SourceFile { get { return "modules/mod_authz_groupfile.c"; } }

        public CachePolicyFlags Kind { get { return Feature; } }

        private ILogger m_Logger;

        private readonly ApeOption[] m_DirectivesInfo = {
            new ApeOption("AuthGroupFile", ContentCategory.TakeOneArgument, FileAccessFlags.DirectoryAny, Talvotra.Ape.EAllowOverride.AuthConfig,
                "text file containing group names and member user IDs"),
        };


        public override string ToString()
        {
            return DefaultModuleName;
        }

        public IPolicy Build(IUrlContext urlContext)
        {
            return new GroupFileConfig();
        }


        static public readonly char GroupSeparator = ':';
        static public readonly string GroupKey = "group";

        static public String DefaultModuleName = "authz_groupfile_module";
    }
}
