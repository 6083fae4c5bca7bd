/*
 * Holds the ordered SeoRule list of a config block. While parsing, conditions wait in pending
 * until their rule arrives, and AddRule stores each rule. Attach makes a block share another
 * block's list. At request time, Evaluate redirects on the first redirecting rule that rewrites
 * the raw URL. Describe prints the rules back as SeoRule lines.
 */
using System.Collections.Generic;

using Core;

namespace ApeModules {
    internal class RuleSet : LoggerBase, IPolicy {
        public string Describe(bool html) {
            var text = new System.Text.StringBuilder();
            // Example: a rule with pattern "^a$", replacement "/b" and flags "r=302" prints as
            // "SeoRule ^a$ /b [r=302]". When there are no flags, the brackets are left out.
            foreach (RewriteRule2 rule in Rules) text.AppendLine("SeoRule " + rule.Pattern + " " + rule.Replacement + (rule.Flags.Length > 0 ? " [" + rule.Flags + "]" : ""));
            return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
        }

        /// <summary>
        /// At the output: a request whose URL a redirecting rule matches is redirected to the new
        /// URL; other pages get the link filter.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context) {
            // With no rules, the request goes on untouched.
            if (Rules.Count == 0) return Verdict.Continue;
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            foreach (RewriteRule2 rule in Rules) {
                string url;
                // Rules are tried in list order, and only those with a nonzero status are tried;
                // the others are left to the link filter. Each call gets a fresh, empty map list.
                if (rule.RedirectStatus != 0 && rule.TryRewriteUrl(context, new List<RewriteMap>(), context.Request.RawUrl, out url)) {
                    // Ends the request with the rule's status and the rewritten URL; Done stops
                    // the remaining rules.
                    request.EndWithError(rule.RedirectStatus, url, "");
                    return Verdict.Done;
                }
            }
            request.Session.Exists(SeoModule.DefaultModuleName);
            return Verdict.Continue;
        }
        public override string ToString() {
            return SeoModule.ModuleTag;
        }

        public RuleSet(string path, string uri) {
            // Rules always starts as an empty list.
            Rules = new List<RewriteRule2>();

            mUri = uri;
        }

        public void Attach(IPolicy other) {
            RuleSet current = (RuleSet)other;
            // This assigns the same list instance, not a copy, so rules added later through either
            // object appear in both; pending is not carried over.
            this.Rules = current.Rules;

            this.mUri = current.mUri;
        }

        public List<RewriteRule2> Rules {
            get;
            set;
        }

        private string mUri;

        /// <summary>
        /// Holds the conditions read since the last rule, or null when there are none.
        /// </summary>
        private RewriteRule2 pending;

        /// <summary>
        /// SeoCond lines come before their SeoRule: they wait on a placeholder rule until it comes.
        /// </summary>
        internal void AddPendingCondition(Talvotra.Ape.Mod.RewriteCond condition) {
            // The placeholder is only a holder for conditions and is never added to Rules.
            if (pending == null) pending = new RewriteRule2("", "", "");
            pending.Conditions.Add(condition);
        }

        internal void AddRule(RewriteRule2 rule) {
            if (pending != null) {
                // Example: after SeoCond A, SeoCond B and then SeoRule X, rule X gets A and B
                // after any conditions it already had. Clearing pending means the next rule starts
                // with no conditions.
                rule.Conditions.AddRange(pending.Conditions);
                pending = null;
            }
            Rules.Add(rule);
        }
    }
}
