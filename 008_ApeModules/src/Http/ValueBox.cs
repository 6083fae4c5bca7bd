/*
 * Base for the typed boxes: it holds a raw object and an IsSet flag that both constructors leave
 * false.
 */
namespace Http
{
    internal class ValueBox
    {
        protected object rawValue;
        protected bool isSet;

        public ValueBox()
        {
            this.isSet = false;
        }

        public ValueBox(object value)
        {
            this.rawValue = value;
            this.isSet = false;
        }

        public bool IsSet
        {
            get
            {
                return this.isSet;
            }
        }

        /// <summary>
        /// Copies only an explicitly set value, so this box's default survives an unset source.
        /// </summary>
        public void CopyFrom(ValueBox other)
        {
            if (other.isSet)
            {
                this.rawValue = other.rawValue;
                this.isSet = true;
            }
        }
    }
}
