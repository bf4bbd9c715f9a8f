/*
 * Stores a double configuration value without range clamping, using AttributeAccessor's
 * equality-checked setter and the descriptor's serializer unchanged.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class DoubleAttributeAccessor : AttributeAccessor<double>
    {
        public DoubleAttributeAccessor(IAttributedElement owner, IDoubleAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
