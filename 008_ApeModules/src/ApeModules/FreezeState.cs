/*
 * Holds the link-freeze settings: an enabled flag (default true), a size limit (default 2097152,
 * that is 2 × 1024 × 1024) and the rule list. Attach takes on another FreezeState's settings.
 */
using Core;
using Http;
using System.Collections.Generic;

namespace ApeModules
{
    internal class FreezeState : LoggerBase, IPolicy
    {
        public bool Enabled
        {
            get
            {
                return (bool)this._activeSetter;
            }
            set
            {
                this._activeSetter.Value = value;
            }
        }

        public List<FreezeRule> Rules
        {
            get
            {
                return this._rules;
            }
        }

        public long MaxSize
        {
            get
            {
                return (long)this._maxHtmlSize;
            }
            set
            {
                this._maxHtmlSize.Value = value;
            }
        }

        public void Attach(IPolicy param)
        {
            // Any other IPolicy type throws InvalidCastException. CopyFrom keeps this object's
            // values wherever the other's were never set, and the rule list is shared by
            // reference, not copied.
            FreezeState freezeState = (FreezeState)param;
            this._activeSetter.CopyFrom(freezeState._activeSetter);
            this._maxHtmlSize.CopyFrom(freezeState._maxHtmlSize);
            this._rules = freezeState._rules;
        }

        private readonly BoolBox _activeSetter = new BoolBox(true);
        private List<FreezeRule> _rules = new List<FreezeRule>();
        private readonly LongBox _maxHtmlSize = new LongBox(2097152L);
    }
}
