// Stand-in for the Galvelin.Common.Primitives ToSourceable... extension methods: they wrap a value
// set in code (no source text unless one is given) into a Sourceable.
using System;

namespace Galvelin.Common.Primitives
{
    public static class SourceableExtensions
    {
        public static Sourceable<string, T> ToSourceableEnum<T>(this T value, string source = null) where T : struct, Enum
            => new Sourceable<string, T>(source, value);

        public static Sourceable<string, int?> ToSourceableNullableInt(this int? value, string source = null)
            => new Sourceable<string, int?>(source, value);

        public static Sourceable<string, int?> ToSourceableNullableInt(this int value, string source = null)
            => new Sourceable<string, int?>(source, value);

        public static Sourceable<string, decimal?> ToSourceableNullableDecimal(this decimal? value, string source = null)
            => new Sourceable<string, decimal?>(source, value);

        public static Sourceable<string, decimal?> ToSourceableNullableDecimal(this decimal value, string source = null)
            => new Sourceable<string, decimal?>(source, value);

        public static Sourceable<string, DateTime?> ToSourceableNullableDateTime(this DateTime? value, string source = null)
            => new Sourceable<string, DateTime?>(source, value);

        public static Sourceable<string, DateTime?> ToSourceableNullableDateTime(this DateTime value, string source = null)
            => new Sourceable<string, DateTime?>(source, value);
    }
}
