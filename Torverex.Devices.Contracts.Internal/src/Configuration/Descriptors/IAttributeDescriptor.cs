using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface IAttributeDescriptorBase
    {
        /// <summary>
        /// Gets the attribute identifier.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets a user visible description of the attribute.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Builds the per-element accessor that holds this attribute's value for the given owner.
        /// </summary>
        IAttributeAccessorBase CreateAttribute(IAttributedElement owner);
    }

    /// <summary>
    /// Adds a typed initial value and the serializer used to convert values of TValueType.
    /// </summary>
    public interface IAttributeDescriptor<TValueType> : IAttributeDescriptorBase
    {
        TValueType InitialValue { get; }

        IValueTypeSerializer<TValueType> ValueSerializer { get; }
    }
}
