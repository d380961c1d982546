// Stand-in for Galvelin.Common.Primitives.Sourceable: a value read from a file together with the
// text it was read from. Compared and converted by its value; the source text is what a writer
// puts back, so a value that was only read keeps its text unchanged.
using System;
using System.Collections.Generic;

namespace Galvelin.Common.Primitives
{
    /// <summary>
    /// A value together with the source it was read from (for example the text of an XML element).
    /// </summary>
    public struct Sourceable<TSource, TValue> : IEquatable<Sourceable<TSource, TValue>>
    {
        public Sourceable(TSource source, TValue value)
        {
            Source = source;
            Value = value;
        }

        /// <summary>The source the value was read from; the default when the value was set in code.</summary>
        public TSource Source { get; }

        /// <summary>The value.</summary>
        public TValue Value { get; }

        public static implicit operator TValue(Sourceable<TSource, TValue> sourceable) => sourceable.Value;

        public static implicit operator Sourceable<TSource, TValue>(TValue value) => new Sourceable<TSource, TValue>(default, value);

        public static bool operator ==(Sourceable<TSource, TValue> left, Sourceable<TSource, TValue> right) => left.Equals(right);

        public static bool operator !=(Sourceable<TSource, TValue> left, Sourceable<TSource, TValue> right) => !left.Equals(right);

        public static bool operator ==(Sourceable<TSource, TValue> left, TValue right) => EqualityComparer<TValue>.Default.Equals(left.Value, right);

        public static bool operator !=(Sourceable<TSource, TValue> left, TValue right) => !(left == right);

        public static bool operator ==(TValue left, Sourceable<TSource, TValue> right) => EqualityComparer<TValue>.Default.Equals(left, right.Value);

        public static bool operator !=(TValue left, Sourceable<TSource, TValue> right) => !(left == right);

        public bool Equals(Sourceable<TSource, TValue> other) => EqualityComparer<TValue>.Default.Equals(Value, other.Value);

        public override bool Equals(object obj)
        {
            if (obj is Sourceable<TSource, TValue> other)
            {
                return Equals(other);
            }

            if (obj is TValue value)
            {
                return EqualityComparer<TValue>.Default.Equals(Value, value);
            }

            return obj == null && Value == null;
        }

        public override int GetHashCode() => Value == null ? 0 : EqualityComparer<TValue>.Default.GetHashCode(Value);

        public override string ToString() => Value?.ToString();
    }
}
