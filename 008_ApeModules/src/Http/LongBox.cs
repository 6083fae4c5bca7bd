/*
 * Wraps a long over ValueBox. It converts implicitly to long, formats through LongBoxHelper, and
 * is marked set only by assigning Value.
 */
namespace Http
{
    internal sealed partial class LongBox : ValueBox
    {
        public long Value
        {
            get
            {
                return (long)this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public LongBox()
        {
            this.rawValue = 0L;
        }

        /// <summary>
        /// Leaves IsSet false, so a default such as FreezeState's size limit is not copied by
        /// CopyFrom.
        /// </summary>
        public LongBox(long value)
            : base((object)value)
        {
        }

        public static implicit operator long(LongBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return LongBox.LongBoxHelper.Format((object)this);
        }
    }
}
