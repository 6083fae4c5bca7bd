/*
 * Condition that matches only when the left operand names an existing directory; other arguments
 * are ignored.
 */
using System.IO;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondDirectory : ICondFunctcion
    {
        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
            return Directory.Exists(lhs);
        }

        #endregion
    }
}
