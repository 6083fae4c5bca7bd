/*
 * Two ValueBox wrappers give typed access to the shared rawValue field: one holds an EOptions flag
 * value, the other a map from int keys to names. Assigning through either typed setter also sets
 * isSet, which marks the value as explicitly given.
 */
using System.Collections.Generic;
using Talvotra.Ape;

namespace Http
{
    internal sealed class OptionsValue : ValueBox
    {
        public EOptions Options
        {
            set { rawValue = value; isSet = true; }
            get
            {
                return (EOptions)rawValue;
            }
        }

        public OptionsValue()
        {
            rawValue = EOptions.None;
        }

        public OptionsValue(EOptions val) : base(val) { }
        public static EOptions ToOptions(OptionsValue @this)
        {
            return @this.Options;
        }

        public override string ToString()
        {
            return ((EOptions)this.rawValue).ToString();
        }
    }

    internal sealed class StringMapValue : ValueBox
    {
        public StringMapValue()
        {
            this.rawValue = null;
        }

        public StringMapValue(Dictionary<int, string> val)
            : base(val)
        {
        }

        public Dictionary<int, string> Entries
        {
            get
            {
                return (Dictionary<int, string>)rawValue;
            }
            set
            {
                rawValue = value;
                isSet = true;
            }
        }

        public static Dictionary<int, string> GetEntries(StringMapValue @this)
        {
            return @this.Entries;
        }

        public void SetEntry(int nameStart, string name)
        {
            // When isSet is false, a new map replaces rawValue before the entry is stored. The
            // Entries setter then sets isSet, so later calls add to that same map, and a repeated
            // key overwrites its earlier name.
            if (!this.isSet) this.Entries = new Dictionary<int, string>();
            this.Entries[nameStart] = name;
        }
    }
}
