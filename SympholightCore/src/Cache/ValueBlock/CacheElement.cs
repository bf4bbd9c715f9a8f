using System;

namespace SympholightCore.Cache.ValueBlock
{
    /// <summary>
    /// One cached value of a value block: the value as string and the name of its type. Two
    /// elements are equal when both strings are equal.
    /// </summary>
    public sealed class CacheElement : IEquatable<CacheElement>
    {
        #region Constructors

        public CacheElement(string value, string valueType)
        {
            Value = value;
            ValueType = valueType;
        }

        #endregion Constructors

        #region Properties

        public string Value { get; }

        public string ValueType { get; }

        #endregion Properties

        #region Methods

        public bool Equals(CacheElement other)
        {
            return other != null && string.Equals(Value, other.Value) && string.Equals(ValueType, other.ValueType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CacheElement);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Value, ValueType);
        }

        #endregion Methods
    }
}
