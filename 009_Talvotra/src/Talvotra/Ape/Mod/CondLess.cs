/*
 * Condition true when lhs sorts strictly before rhs under culture-sensitive String.Compare,
 * optionally ignoring case; "a" against "b" matches, equal strings do not.
 */
using System;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondLess : ICondFunctcion
    {
        private readonly bool _ignoreCase;

        public CondLess(bool ignoreCase) {
            _ignoreCase = ignoreCase;
        }

        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
            return 0 > String.Compare(lhs, rhs, _ignoreCase);
        }

        #endregion
    }
}
