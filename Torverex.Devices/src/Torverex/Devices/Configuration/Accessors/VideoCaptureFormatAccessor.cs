/*
 * Stores an IVideoCaptureFormat configuration value. It changes only when object.Equals reports a
 * difference, and its text comes from the descriptor's serializer when one is present.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.VideoInput.Contracts;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class VideoCaptureFormatAccessor : AttributeAccessor<IVideoCaptureFormat>
    {
        public VideoCaptureFormatAccessor(IAttributedElement owner, IAttributeDescriptor<IVideoCaptureFormat> descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
