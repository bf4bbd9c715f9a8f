/*
 * Holds one typed configuration value for an attributed element and converts it to and from text
 * through the descriptor's serializer. The constructor takes the serializer and the starting value
 * from the descriptor. Value, ResetValue, SetValue and TryParse all assign through the Value
 * setter, which raises the base class's changing and changed notifications only when the value
 * really differs. SetValueForceUpdate skips that comparison and notifies even when the new value
 * equals the old one.
 */
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    public abstract class AttributeAccessor<TValueType> : AttributeAccessorBase, IAttributeAccessor<TValueType>
    {
        /// <summary>
        /// Aktueller Wert
        /// </summary>
        protected TValueType _value;

        /// <summary>
        /// Serializer für den Value;
        /// </summary>
        private readonly IValueTypeSerializer<TValueType> _serializer;

        protected AttributeAccessor(IAttributedElement owner, IAttributeDescriptor<TValueType> descriptor)
            : base(owner, descriptor)
        {
            Descriptor = descriptor;
            _serializer = descriptor.ValueSerializer;
            _value = descriptor.InitialValue;
        }

        public new IAttributeDescriptor<TValueType> Descriptor { get; }

        public virtual TValueType Value
        {
            get { return _value; }
            set
            {
                // This is the static object.Equals, so two nulls count as equal and raise no
                // events, and value types are boxed for the comparison.
                if (!Equals(_value, value))
                {
                    FireChanging();
                    _value = value;
                    FireChanged();
                }
            }
        }

        #region IAttributeAccessor Members

        /// <summary>
        /// Gets the text value of the data.
        /// </summary>
        public override string TextValue => _serializer != null ? _serializer.GetTextValue(Value) : Value?.ToString();

        /// <summary>
        /// Tries to convert a string, in particular the one read from a config file, into a value.
        /// </summary>
        public override bool TryParse(string value)
        {
            if (_serializer == null)
                return false;

            // Value is assigned only when the parse succeeds, so a failed parse leaves the current
            // value untouched. A missing serializer has already returned false above.
            var success = Descriptor.ValueSerializer.ParseTextValue(value, true, Descriptor.InitialValue, out TValueType parsedValue);

            if (success)
                Value = parsedValue;

            return success;
        }

        public sealed override void ResetValue()
        {
            Value = Descriptor.InitialValue;
        }

        public sealed override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            Value = (TValueType)value;
        }

        /// <summary>
        /// With no equality check, listeners are notified even when the same value is written
        /// again.
        /// </summary>
        public override void SetValueForceUpdate(object value)
        {
            FireChanging();
            _value = (TValueType)value;
            FireChanged();
        }


        public sealed override System.Type GetValueType()
        {
            return typeof(TValueType);
        }
        #endregion
    }
}
