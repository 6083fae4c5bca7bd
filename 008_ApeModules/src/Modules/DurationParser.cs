/*
 * Converts expiry durations to seconds: ToSeconds scales an amount by a named unit, and
 * ParseDuration reads a bare number and maps parse failures to the application's own exceptions.
 * The two methods are independent, and ParseDuration does not call ToSeconds.
 */
using System;
using App.Errors;

namespace Modules
{
    internal sealed class DurationParser
    {
        public DurationParser()
        {
        }

        /// <summary>
        /// Units match case-sensitively in singular or plural form; a month counts as 30 days and a
        /// year as 365, so 2 months gives 5,184,000 seconds.
        /// </summary>
        public static double ToSeconds(string unit, double amount)
        {
            switch (unit)
            {
                case "years":
                case "year":
                    return amount * 60d * 60d * 24d * 365d;
                case "months":
                case "month":
                    return amount * 60d * 60d * 24d * 30d;
                case "weeks":
                case "week":
                    return amount * 60d * 60d * 24d * 7d;
                case "days":
                case "day":
                    return amount * 60d * 60d * 24d;
                case "hours":
                case "hour":
                    return amount * 60d * 60d;
                case "minutes":
                case "minute":
                    return amount * 60d;
                case "seconds":
                case "second":
                    return amount;
                default:
                    throw new App.Errors.ArgumentFormatException(unit);
            }
        }

        public static double ParseDuration(string value)
        {
            try
            {
                // Parsing follows the current culture's number format.
                return Convert.ToDouble(value);
            }
            catch (FormatException)
            {
                throw new App.Errors.WrongNumericFormatException(value);
            }
            catch (OverflowException)
            {
                throw new App.Errors.ValueOutOfRangeException(value);
            }
        }
    }
}
