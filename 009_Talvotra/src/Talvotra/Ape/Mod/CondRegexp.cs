/*
 * Condition that matches lhs against the regular expression in its second argument and appends the
 * captured groups to the caller's collection.
 */
using System;
using System.Text.RegularExpressions;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondRegexp : ICondFunctcion
    {
        private bool _ignoreCase;

        public CondRegexp(bool ignoreCase) {
            _ignoreCase = ignoreCase;
        }

        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string pattern, TalvotraGroupCollection grMatch) {
            try {
                Match m = Regex.Match(lhs, pattern, _ignoreCase? RegexOptions.IgnoreCase : RegexOptions.None);
                bool ret = m.Success;
                GroupCollection grs = m.Groups;
                // Group 0 is the whole match, so only groups from 1 upward are appended, even when
                // the match fails.
                for (int i = 1; i < grs.Count; i++) {
                    grMatch.Add(grs[i]);
                }
                return ret;
            } catch (ArgumentException e) {
                throw new App.Errors.RegexCompileException(pattern, e);
            }
        }

        #endregion
    }
}
