/*
 * Stores a byte configuration value; RangeAttributeAccessor clamps it into the descriptor's
 * minimum and maximum before change notification.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class ByteAttributeAccessor : RangeAttributeAccessor<byte>
    {
        public ByteAttributeAccessor(IAttributedElement owner, IByteAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
