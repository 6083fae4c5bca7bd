/*
 * Wraps a string over ValueBox. It starts as an empty string, converts implicitly to string, and
 * its ToString returns the same text.
 */
namespace Http
{
    internal class StringBox : ValueBox
    {
        public string Value
        {
            get
            {
                // Reads through as, so a null or non-string raw value comes back as null instead
                // of throwing.
                return this.rawValue as string;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public StringBox()
        {
            this.rawValue = string.Empty;
        }

        public StringBox(string value)
            : base((object)value)
        {
        }

        public static implicit operator string(StringBox box)
        {
            return box.Value;
        }

        public override string ToString()
        {
            return (string)this;
        }
    }
}
