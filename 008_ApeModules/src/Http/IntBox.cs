/*
 * Wraps an int over ValueBox. It starts at 0 unless a value is passed, converts implicitly to int,
 * and formats through IntBoxHelper.
 */
namespace Http
{
    internal partial class IntBox : ValueBox
    {
        public int Value
        {
            get
            {
                return (int)this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public IntBox()
        {
            this.rawValue = 0;
        }

        /// <summary>
        /// Leaves IsSet false, so CopyFrom treats this value as a default and skips it.
        /// </summary>
        public IntBox(int value)
            : base((object)value)
        {
        }

        public static implicit operator int(IntBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return IntBox.IntBoxHelper.Format((object)this);
        }
    }
}
