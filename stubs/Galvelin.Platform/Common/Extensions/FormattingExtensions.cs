// Stand-in for the Galvelin.Common extension methods: ToFormattedString for amounts and dates.
using System;
using System.Globalization;

namespace Galvelin.Common.Extensions
{
    public static class FormattingExtensions
    {
        /// <summary>
        /// The amount with a fixed number of decimals in the invariant culture, e.g. 5.275m with 2
        /// gives "5.28" (rounded away from zero at halves, as "F" formatting does); with
        /// <paramref name="useGroupSeparator"/> thousands are grouped ("1,234.50"). Null gives null.
        /// </summary>
        public static string ToFormattedString(this decimal? value, int decimals, bool useGroupSeparator)
        {
            if (!value.HasValue)
            {
                return null;
            }

            if (decimals < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(decimals), decimals, "The number of decimals may not be negative.");
            }

            var format = (useGroupSeparator ? "N" : "F") + decimals.ToString(CultureInfo.InvariantCulture);
            return value.Value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>The date in the given format, invariant culture ("dd/MM/yyyy" gives "05/03/2024").</summary>
        public static string ToFormattedString(this DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
