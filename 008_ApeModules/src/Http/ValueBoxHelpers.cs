/*
 * Each box type gets a nested static Format helper. It casts the object to that box and turns
 * rawValue into text with the invariant culture, so the output never depends on the thread's
 * culture. Passing a different box type throws InvalidCastException.
 */
namespace Http
{
    // The Format helpers the boxes' ToString calls: the value in invariant culture.
    internal partial class BoolBox
    {
        internal static class BoolBoxHelper
        {
            internal static string Format(object box)
            {
                // A null box passes the cast and then fails on the rawValue access with
                // NullReferenceException.
                return System.Convert.ToString(((BoolBox)box).rawValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    internal sealed partial class DoubleBox
    {
        internal static class DoubleBoxHelper
        {
            internal static string Format(object box)
            {
                // With the invariant culture, a value such as 1.5 is written with a dot as the
                // decimal separator, whatever culture the thread uses.
                return System.Convert.ToString(((DoubleBox)box).rawValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    internal partial class FloatBox
    {
        internal static class FloatBoxHelper
        {
            internal static string Format(object box)
            {
                return System.Convert.ToString(((FloatBox)box).rawValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    internal partial class IntBox
    {
        internal static class IntBoxHelper
        {
            internal static string Format(object box)
            {
                // An IntBox value is written with no group separators, so -1234 stays -1234.
                return System.Convert.ToString(((IntBox)box).rawValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    internal sealed partial class LongBox
    {
        internal static class LongBoxHelper
        {
            internal static string Format(object box)
            {
                return System.Convert.ToString(((LongBox)box).rawValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
