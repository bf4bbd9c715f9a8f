using System;

namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// This abstract class defines a generic interface for reading and updating a specific property
    /// rendering parameter.
    /// </summary>
    /// <typeparam name="TValueType">The value type of the accessed device property.</typeparam>
    public abstract class PropertyAccessor<TValueType> : PropertyAccessorBase
    {
        #region Fields

        /// <summary>
        /// Holds default(TValueType) until a derived constructor or caller assigns it.
        /// </summary>
        private TValueType _value;

        #endregion

        #region CTOR

        /// <summary>
        /// Protected CTOR to ensure correct initialization of all internal data structures via 
        /// <see cref="PropertyDescriptor{TValueType}"/>'s <see cref="PropertyDescriptor{TValueType}.GetAccessor"/> 
        /// method.
        /// </summary>
        /// <param name="descriptor">The descriptor of the referenced property.</param>
        protected PropertyAccessor(PropertyDescriptor<TValueType> descriptor)
            : base(descriptor)
        {
            // The base constructor has already stored the descriptor when this check runs, but the
            // throw discards the half-built object.
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public virtual TValueType Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Converts the value to <see cref="Boolean"/>.
        /// </summary>
        /// <returns>The value as <see cref="Boolean"/>.</returns>
        public override bool ToBool()
        {
            // Convert returns false for a null value and throws InvalidCastException for types
            // without an IConvertible path.
            return Convert.ToBoolean(Value);
        }

        /// <summary>
        /// Converts the value to <see cref="Int64"/>.
        /// </summary>
        /// <returns>The value as <see cref="Int64"/>.</returns>
        public override long ToInt64()
        {
            // A null value gives 0; a fractional value is rounded, and an out-of-range value
            // throws OverflowException.
            return Convert.ToInt64(Value);
        }

        /// <summary>
        /// Converts the value to <see cref="Double"/>.
        /// </summary>
        /// <returns>The value as <see cref="Double"/>.</returns>
        public override double ToDouble()
        {
            // A null value gives 0.0.
            return Convert.ToDouble(Value);
        }

        /// <summary>
        /// Gets the value as <see cref="Object"/>.
        /// </summary>
        /// <returns>The value as <see cref="Object"/>.</returns>
        public override object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Gets a human readable string representation of the value reflecting the <see cref="Object"/> type of
        /// this instance.
        /// </summary>
        public override string ToString()
        {
            // Both a null value and a ToString that returns null produce the text "null", so this
            // never returns null.
            return (Value != null ? Value.ToString() : null) ?? "null";
        }

        #endregion
    }
}
