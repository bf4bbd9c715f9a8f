/*
 * Generic middle layer of the attribute descriptor hierarchy. It adds a typed initial value and a
 * serializer for that type to the identifier and description kept by the base class. Concrete
 * descriptors such as the bool and byte ones pass these up through this constructor. Both values
 * are read-only afterwards.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Contracts.Internal;

namespace Torverex.Devices.Configuration.Descriptors
{
    public abstract class AttributeDescriptor<TValueType> : AttributeDescriptorBase, IAttributeDescriptor<TValueType>
    {
        private readonly TValueType _initialValue;
        private readonly IValueTypeSerializer<TValueType> _valueSerializer;

        /// <summary>
        /// No argument is checked here, so a null serializer is stored as is and handed out
        /// unchanged by ValueSerializer.
        /// </summary>
        protected AttributeDescriptor(string identifier, string description, TValueType initialValue, IValueTypeSerializer<TValueType> valueSerializer)
            : base(identifier, description)
        {
            _initialValue = initialValue;
            _valueSerializer = valueSerializer;
        }

        public TValueType InitialValue
        {
            get
            {
                return _initialValue;
            }
        }

        public IValueTypeSerializer<TValueType> ValueSerializer
        {
            get
            {
                return _valueSerializer;
            }
        }
    }
}
