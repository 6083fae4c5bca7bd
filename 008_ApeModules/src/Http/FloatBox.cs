/*
 * Wraps a float over ValueBox. It converts implicitly to float, formats through FloatBoxHelper,
 * and is marked set only by assigning Value.
 */
namespace Http
{
    internal partial class FloatBox : ValueBox
    {
        public float Value
        {
            get
            {
                return (float)this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public FloatBox()
        {
            this.rawValue = 0f;
        }

        /// <summary>
        /// The given value is a default: IsSet stays false until Value is assigned.
        /// </summary>
        public FloatBox(float value)
            : base((object)value)
        {
        }

        public static implicit operator float(FloatBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return FloatBox.FloatBoxHelper.Format((object)this);
        }
    }
}
