// Stand-in for the Galvelin.Common extension methods: ToInvariantString on any value.
using System;
using System.Globalization;

namespace Galvelin.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>The value as text in the invariant culture (numbers with a '.' decimal point,
        /// no group separators). Null gives null.</summary>
        public static string ToInvariantString(this object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is double d)
            {
                return d.ToString("R", CultureInfo.InvariantCulture);
            }

            if (value is float f)
            {
                return f.ToString("R", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
