/*
 * Wraps a double over ValueBox. Only the Value setter marks it as set, it converts implicitly to
 * double, and DoubleBoxHelper formats it.
 */
namespace Http
{
    internal sealed partial class DoubleBox : ValueBox
    {
        public double Value
        {
            get
            {
                return (double)this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public DoubleBox()
        {
            this.rawValue = 0d;
        }

        /// <summary>
        /// Starts with the given value but unset, so another box's CopyFrom from this one does
        /// nothing.
        /// </summary>
        public DoubleBox(double value)
            : base((object)value)
        {
        }

        public static implicit operator double(DoubleBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return DoubleBox.DoubleBoxHelper.Format((object)this);
        }
    }
}
