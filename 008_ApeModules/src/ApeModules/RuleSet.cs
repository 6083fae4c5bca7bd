using System.Collections.Generic;

using Core;

namespace ApeModules {
    /// <summary>
    /// Holds the rewrite rules for one configuration scope.
    /// </summary>
    internal class RuleSet : LoggerBase, IPolicy {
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
