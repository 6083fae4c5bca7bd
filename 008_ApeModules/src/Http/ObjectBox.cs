/*
 * Wraps any object over ValueBox; it starts null unless a value is passed, and only assigning
 * Value marks it as set for CopyFrom.
 */
namespace Http
{
    internal class ObjectBox : ValueBox
    {
        public object Value
        {
            get
            {
                return this.rawValue;
            }
            set
            {
                this.rawValue = value;
                this.isSet = true;
            }
        }

        public ObjectBox()
        {
            this.rawValue = null;
        }

        public ObjectBox(object value)
            : base(value)
        {
        }
    }
}
