/*
 * Wraps a bool over ValueBox. Assigning Value marks the box as set, the box converts implicitly to
 * bool, and BoolBoxHelper formats it.
 */
namespace Http
{
    internal partial class BoolBox : ValueBox
    {
        public bool Value
        {
            get
            {
                return (bool)this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public BoolBox()
        {
            this.rawValue = false;
        }

        /// <summary>
        /// A value passed here is only a default: IsSet stays false, so CopyFrom will not copy it.
        /// </summary>
        public BoolBox(bool value)
            : base((object)value)
        {
        }

        public static implicit operator bool(BoolBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return BoolBox.BoolBoxHelper.Format((object)this);
        }
    }
}
