/*
 * Stores a bool configuration value with AttributeAccessor's plain change-notifying behavior,
 * adding only a typed descriptor to the constructor.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class BoolAttributeAccessor : AttributeAccessor<bool>
    {
        public BoolAttributeAccessor(IAttributedElement owner, IBoolAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
