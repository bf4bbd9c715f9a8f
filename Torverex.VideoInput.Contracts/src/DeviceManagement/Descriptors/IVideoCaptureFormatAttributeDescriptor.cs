using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.VideoInput.Contracts.DeviceManagement.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a video capture format.
    /// </summary>
    public interface IVideoCaptureFormatAttributeDescriptor : IAttributeDescriptor<IVideoCaptureFormat>
    {
    }
}
