/*
 * Holds an IVideoCaptureFormat value. Unlike its siblings it takes the generic
 * IAttributeDescriptor rather than a type-specific descriptor, and it adds no behavior.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.VideoInput.Contracts;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class VideoCaptureFormatAttribute : AttributeAccessor<IVideoCaptureFormat>
  {
    public VideoCaptureFormatAttribute(IAttributedElement owner, IAttributeDescriptor<IVideoCaptureFormat> descriptor)
      : base(owner, descriptor)
    {}
  }
}
