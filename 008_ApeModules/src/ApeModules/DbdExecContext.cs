using Core;

namespace ApeModules {
    internal sealed class DbdExecContext : LoggerBase, IPolicy {
        // Not in the first commit: written with the module.
        public string Describe(bool html) { throw new System.NotImplementedException(); }
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
        /// <summary>
        /// Holds no state, so merging from another scope does nothing.
        /// </summary>
        public void Attach(IPolicy other) {
        }

        public override string ToString() {
            return DbdExecModule.ModuleName;
        }
    }
}
