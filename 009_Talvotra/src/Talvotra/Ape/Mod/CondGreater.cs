/*
 * Condition true when lhs sorts strictly after rhs under culture-sensitive String.Compare,
 * optionally ignoring case; "b" against "a" matches, equal strings do not.
 */
using System;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondGreater : ICondFunctcion
    {
        private readonly bool _ignoreCase;

        public CondGreater(bool ignoreCase) {
            _ignoreCase = ignoreCase;
        }

        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
            return 0 < String.Compare(lhs, rhs, _ignoreCase);
        }

        #endregion
    }
}
