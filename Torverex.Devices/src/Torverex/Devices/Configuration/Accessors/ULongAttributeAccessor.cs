/*
 * Stores a ulong configuration value that RangeAttributeAccessor clamps into the descriptor's
 * bounds, so out-of-range assignments land on the nearest bound.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class ULongAttributeAccessor : RangeAttributeAccessor<ulong>
    {
        public ULongAttributeAccessor(IAttributedElement owner, IULongAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
