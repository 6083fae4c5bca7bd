/*
 * Holds one location's group table and applies it to "require group" lines. The table and path
 * come from AuthzGroupFileModule.HandleDirective, and Attach can take them over from a parent
 * config. Evaluate checks the authenticated user against the groups named in the request's require
 * lines. Describe renders the setting back as directive text.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace ApeModules
{
    using System.Collections.Generic;

    class GroupFileConfig : IPolicy
    {
        public string Describe(bool html)
        {
            // Yields an empty string when no file was set, so a config without the directive adds
            // nothing to the description.
            return string.IsNullOrEmpty(m_GroupFilePath) ? "" : "AuthGroupFile " + m_GroupFilePath + Environment.NewLine;
        }

        /// <summary>
        /// Require group grants access to a member of a listed group of the group file; when the
        /// user is in none of them, 401.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            RequestContext request = (RequestContext)context;
            string user = AuthConstants.GetUser(request);
            // Without a user name there is nothing to check yet, so the request goes on unchanged.
            if (user == null) return Verdict.Continue;
            bool required = false;
            foreach (string line in AuthConstants.Requires(request))
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Only lines whose first word is "group", in any case, count here. Other kinds of
                // require line are skipped.
                if (words.Length == 0 || !words[0].Equals(AuthzGroupFileModule.GroupKey, StringComparison.OrdinalIgnoreCase)) continue;
                required = true;
                List<string> members;
                for (int i = 1; i < words.Length; i++)
                    if (Groups.TryGetValue(words[i], out members) && members.Contains(user)) return Verdict.Done;
            }
            // If no require line named groups, this policy has no say. The request is refused only
            // when group lines exist and none of them matched.
            if (!required) return Verdict.Continue;
            context.Log(Talvotra.Ape.ELogLevel.Error, this, "Authorization of user {0} to access {1} failed, reason: user is not part of the 'require'ed group(s).", user, context.Request.RawUrl);
            return AuthConstants.Unauthorized(request);
        }
        public Dictionary<string, List<string>> Groups;

        public bool EnableGroupCheck { get { return m_EnableGroupCheck; } set { m_EnableGroupCheck = value; } }
        public bool AllowEmptyGroups { get { return m_AllowEmptyGroups; } set { m_AllowEmptyGroups = value; } }
        public bool CaseSensitive { get { return m_CaseSensitive; } set { m_CaseSensitive = value; } }
        public string GroupFilePath { get { return m_GroupFilePath; } set { m_GroupFilePath = value; } }

        public override string ToString()
        {
            return AuthzGroupFileModule.DefaultModuleName;
        }

        private bool m_EnableGroupCheck = true;
        private bool m_AllowEmptyGroups = true;
        private bool m_CaseSensitive = true;
        private string m_GroupFilePath = "";

        public GroupFileConfig()
            : base()
        {
            // Starts empty, so Evaluate's lookups work on a config that never saw the directive.
            Groups = new Dictionary<string, List<string>>();
        }


        // merge with config from higher location
        public void Attach( IPolicy aiParent )
        {
            GroupFileConfig config = aiParent as GroupFileConfig;
            // A parent of another policy type contributes nothing.
            if (config == null) return;

            if (config.m_EnableGroupCheck) return; //if parent's EnableGroupCheck is set, no merge

            // From here on, the parent's case and empty-group flags always overwrite this config's
            // own.
            m_CaseSensitive = config.m_CaseSensitive;
		    m_AllowEmptyGroups = config.m_AllowEmptyGroups;
            //override Groups and GroupFilePath
            if (!string.IsNullOrEmpty(config.m_GroupFilePath) && !string.Equals(this.m_GroupFilePath, config.m_GroupFilePath) &&
                config.Groups.Count > 0)
            {
                // The parent's dictionary object itself is assigned, so child and parent share one
                // table. Example: with the child's path empty and the parent's path set with three
                // groups, the child takes both the path and the groups.
                Groups = config.Groups;
                m_GroupFilePath = config.m_GroupFilePath;
            }
        }
    }
}
