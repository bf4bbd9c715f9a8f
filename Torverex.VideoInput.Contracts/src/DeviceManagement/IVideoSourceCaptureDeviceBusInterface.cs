using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts.DeviceManagement.Descriptors;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// The bus interface of a video capture device, with its attributes.
    /// </summary>
    public interface IVideoSourceCaptureDeviceBusInterface
    {
        /// <summary>
        /// Gets the bus interface type.
        /// </summary>
        IBusInterfaceType Type { get; }

        /// <summary>
        /// Gets the attribute that identifies the capture device.
        /// </summary>
        IStringAttributeDescriptor AttributeIdentifier { get; }

        /// <summary>
        /// Gets the attribute that holds the chosen capture format.
        /// </summary>
        IVideoCaptureFormatAttributeDescriptor AttributeCaptureFormat { get; }
    }
}
