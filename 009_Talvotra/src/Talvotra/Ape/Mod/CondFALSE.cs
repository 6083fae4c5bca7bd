/*
 * Condition whose IsMatch returns false for any operands and never touches the group collection.
 */
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondFALSE : ICondFunctcion
    {
        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
            return false;
        }

        #endregion
    }
}
