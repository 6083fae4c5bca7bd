using Core;

namespace ApeModules {
    internal sealed class DbdExecContext : LoggerBase, IPolicy {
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
