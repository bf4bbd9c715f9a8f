/*
 * Stores a configuration value of any struct type that implements IConvertible, as the constraint
 * requires; change notification and text conversion come unchanged from AttributeAccessor.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class EnumAttributeAccessor<TValueType> : AttributeAccessor<TValueType>
        where TValueType : struct, IConvertible
    {
        public EnumAttributeAccessor(IAttributedElement owner, IEnumAttributeDescriptor<TValueType> descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
