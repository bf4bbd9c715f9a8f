/*
 * Stores an int configuration value that RangeAttributeAccessor clamps into the descriptor's
 * bounds, so an out-of-range assignment lands on the nearest bound.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class IntegerAttributeAccessor : RangeAttributeAccessor<int>
    {
        public IntegerAttributeAccessor(IAttributedElement owner, IIntegerAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
