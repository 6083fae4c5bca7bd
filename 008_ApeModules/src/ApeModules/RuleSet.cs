using System.Collections.Generic;

using Core;

namespace ApeModules {
    /// <summary>
    /// Holds the rewrite rules for one configuration scope.
    /// </summary>
    internal class RuleSet : LoggerBase, IPolicy {
        // Not in the first commit: written with the module.
        public string Describe(bool html) { throw new System.NotImplementedException(); }
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
        public override string ToString() {
            return SeoModule.ModuleTag;
        }

        public RuleSet(string path, string uri) {
            Rules = new List<RewriteRule2>();

            mUri = uri;
        }

        /// <summary>
        /// Shares the other set's rule list by reference, so later changes to either list show in
        /// both.
        /// </summary>
        public void Attach(IPolicy other) {
            RuleSet current = (RuleSet)other;
            this.Rules = current.Rules;

            this.mUri = current.mUri;
        }

        public List<RewriteRule2> Rules {
            get;
            set;
        }

        private string mUri;
    }
}
