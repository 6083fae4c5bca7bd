/*
 * Condition that tests whether the left operand names an existing file, optionally also requiring
 * it to be non-empty.
 */
using System;
using System.IO;
using Talvotra.Ape.Common;

namespace Talvotra.Ape.Mod
{
    internal class CondFile : ICondFunctcion
    {
        /// <summary>
        /// When set, an existing zero-length file does not match.
        /// </summary>
        private readonly bool _withSize;

        public CondFile() : this(false) { }
        public CondFile(bool withSize) {
            _withSize = withSize;
        }

        #region ICondFunctcion Members

        public bool IsMatch(string lhs, string rhs, TalvotraGroupCollection grMatch) {
            try {
                FileInfo fi = new FileInfo(lhs);
                if(!_withSize) {
                    return fi.Exists;
                }
                return fi.Exists && fi.Length > 0;
            }
            catch (Exception) {
                return false;
            }
        }

        #endregion
    }
}
