using System;
using Torverex.Contracts.Internal;
using SympholightCore.Workflow.Engine;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// A base class for block data types that represent a simple value type.
    /// </summary>
    /// <typeparam name="TValueType">The type of the value type.</typeparam>
    internal abstract class ValueTypeBlockDataType<TValueType> : BlockDataType<TValueType, TValueType>
    {
        /// <summary>
        /// The value serializer.
        /// </summary>
        private readonly IValueTypeSerializer<TValueType> _serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueTypeBlockDataType{TValueType}"/> class.
        /// </summary>
        /// <param name="name">The name of the data type.</param>
        /// <param name="isNumericType">if set to <c>true</c>, indicates that the type is numeric and can be used with arrays. <c>false</c>, if it can not.</param>
        /// <param name="serializer">The value type serializer.</param>
        protected ValueTypeBlockDataType(string name, bool isNumericType, IValueTypeSerializer<TValueType> serializer) :
            base(name, isNumericType)
        {
            // One serializer is used for both design-time and runtime text, so the two phases
            // share one format.
            _serializer = serializer;
        }

        /// <summary>
        /// Gets the textual representation of a value to be used during the design phase.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The text string containing the textual representation of the specified value.</returns>
        public sealed override string GetTextValueForDesignTime(TValueType value)
        {
            return _serializer.GetTextValue(value);
        }

        /// <summary>
        /// Gets the textual representation of a value to be used during the runtime phase.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The text string containing the textual representation of the specified value.</returns>
        public sealed override string GetTextValueForRuntime(TValueType value)
        {
            return _serializer.GetTextValue(value);
        }

        /// <summary>
        /// Parses a textual representation of a value, used during the design phase, and returns a value.
        /// </summary>
        /// <param name="textValue">The text value.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <param name="value">The parsed value.</param>
        /// <returns><c>true</c> or <c>false</c>, if parsing was successful or not, respectively.</returns>
        /// <remarks>
        /// If parsing was successful, a valid value is returned in <paramref name="value" />. If parsing was not successful and the property type supports empty values, <c>null</c> is returned in <paramref name="value" />. If parsing was not successful and the property type does not support empty values, the value of <paramref name="fallbackValue" /> will be returned in <paramref name="value" />.
        /// </remarks>
        public sealed override bool ParseTextValueForDesignTime(string textValue, TValueType fallbackValue, out TValueType value)
        {
            // requiresValue is always false here; a serializer's handling of empty text decides
            // the result.
            return _serializer.ParseTextValue(textValue, false, fallbackValue, out value);
        }

        /// <summary>
        /// Parses a textual representation of a value, used during the runtime phase, and returns a value.
        /// </summary>
        /// <param name="textValue">The text value.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <param name="value">The parsed value.</param>
        /// <returns><c>true</c> or <c>false</c>, if parsing was successful or not, respectively.</returns>
        /// <remarks>
        /// If parsing was successful, a valid value is returned in <paramref name="value" />. If parsing was not successful and the property type supports empty values, <c>null</c> is returned in <paramref name="value" />. If parsing was not successful and the property type does not support empty values, the value of <paramref name="fallbackValue" /> will be returned in <paramref name="value" />.
        /// </remarks>
        public sealed override bool ParseTextValueForRuntime(string textValue, TValueType fallbackValue, out TValueType value)
        {
            return _serializer.ParseTextValue(textValue, false, fallbackValue, out value);
        }

        /// <summary>
        /// Indicates whether a value of a given type can be converted to this data type.
        /// </summary>
        /// <param name="from">The source type.</param>
        /// <returns><c>true</c> if the source type is implicitly convertible to this data type; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// If this method returns <c>true</c>, no calls to <see cref="Convert" /> should fail.
        /// </remarks>
        public bool CanConvert(Type from)
        {
            // Only the runtime check is consulted, even though Convert serves both phases.
            return CanConvertRuntime(from);
        }

        /// <summary>
        /// Converts the value of a given type/data type to a value of this data type.
        /// </summary>
        /// <typeparam name="TOtherType">The given type.</typeparam>
        /// <param name="from">The value to convert.</param>
        /// <returns>The converted value.</returns>
        /// <exception cref="System.InvalidOperationException">The conversion is not allowed.</exception>
        public TValueType Convert<TOtherType>(TOtherType from)
        {
            if (from == null)
            {
                // A null source returns the default value rather than throwing; for reference
                // types that is null.
                return default(TValueType);
            }
            // The check uses the value's actual runtime type, not TOtherType, so a derived value
            // is judged by its own type.
            if (!CanConvert(from.GetType()))
            {
                throw new InvalidOperationException(
                    $@"Invalid conversion from '{typeof(TOtherType)}' to '{RuntimeValueType}'");
            }
            return DoConvert(from);
        }

        /// <summary>
        /// Assigns the value of a design-time property to a runtime property.
        /// </summary>
        /// <param name="designTimeValue">The value of the design time property.</param>
        /// <param name="target">The target runtime block.</param>
        /// <param name="securityToken">A security token to be used with the runtime block's UpdatePropertyFromOwner methods.</param>
        protected sealed override void AssignDesignTimePropertyValueToRuntime(TValueType designTimeValue, RuntimeBlockProperty<TValueType> target, object securityToken)
        {
            // The value is handed to the target as-is, with no copy, so reference values are
            // shared between design and runtime.
            target.UpdatePropertyFromOwner(securityToken, designTimeValue);
        }

        /// <summary>
        /// Check if the given type can be converted to the given runtime value type.
        /// </summary>
        /// <param name="from">The type from which to convert.</param>
        /// <returns><c>true</c> if this type can be converted from the given type; otherwise, <c>false</c>.</returns>
        /// <remarks>Inheritors should use this method if they can work on any arbitrary type to convert.</remarks>
        protected override bool CheckCanConvertDesignTime(Type from)
        {
            // Design-time and runtime share one conversion rule through CheckCanConvert and
            // DoConvert.
            return CheckCanConvert(from);
        }
        
        /// <summary>
        /// Check if the given type can be converted to the given runtime value type.
        /// </summary>
        /// <param name="from">The type from which to convert.</param>
        /// <returns><c>true</c> if this type can be converted from the given type; otherwise, <c>false</c>.</returns>
        /// <remarks>Inheritors should use this method if they can work on any arbitrary type to convert.</remarks>
        protected override bool CheckCanConvertRuntime(Type from)
        {
            return CheckCanConvert(from);
        }
        
        /// <summary>
        /// Actual conversion code - the CanConvert checks already passed at this point.
        /// </summary>
        /// <typeparam name="TOtherType">The actual runtime type of the value.</typeparam>
        /// <param name="from">The value to convert.</param>
        /// <returns>The converted value.</returns>
        protected override object DoConvertDesignTime<TOtherType>(TOtherType from)
        {
            return DoConvert(from);
        }

        /// <summary>
        /// Actual conversion code - the CanConvert checks already passed at this point.
        /// </summary>
        /// <typeparam name="TOtherType">The actual runtime type of the value.</typeparam>
        /// <param name="from">The value to convert.</param>
        /// <returns>The converted value.</returns>
        protected override object DoConvertRuntime<TOtherType>(TOtherType from)
        {
            return DoConvert(from);
        }

        /// <summary>
        /// Check if the given type can be converted to the given runtime value type.
        /// </summary>
        /// <param name="from">The type from which to convert.</param>
        /// <returns><c>true</c> if this type can be converted from the given type; otherwise, <c>false</c>.</returns>
        protected abstract bool CheckCanConvert(Type from);

        /// <summary>
        /// Actual conversion code - the CanConvert checks already passed at this point.
        /// </summary>
        /// <typeparam name="TOtherType">The actual runtime type of the value.</typeparam>
        /// <param name="other">The value to convert.</param>
        /// <returns>The converted value.</returns>
        protected abstract TValueType DoConvert<TOtherType>(TOtherType other);
    }
}
