/*
 * Converts strings to int or float with the invariant culture, returning a caller-given default
 * instead of throwing, and rounds floats to int as an extension.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Utils
{
    internal static class ConvertEx
    {
        internal static int ToInt32([CanBeNull] string value, int defaultValue)
        {
            // A null, empty or unparsable string gives defaultValue. NumberStyles.Integer allows
            // surrounding whitespace and a sign but no group separators, so "1,000" falls back to
            // the default.
            return value != null && int.TryParse(value, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int result)
                ? result
                : defaultValue;
        }

        internal static float ToSingle([CanBeNull] string value, float defaultValue)
        {
            // AllowThousands lets the invariant comma act as a group separator, so "1,234.5" gives
            // 1234.5 and "1,5" gives 15, not 1.5. Exponents such as "2e3" parse as 2000.
            return value != null && float.TryParse(value,
                NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result)
                ? result
                : defaultValue;
        }

        internal static int RoundToInt(this float value)
        {
            // The float is widened to double and rounded to even at midpoints, so 2.5 gives 2, 3.5
            // gives 4 and -2.5 gives -2.
            return (int) Math.Round(value);
        }
    }
}
