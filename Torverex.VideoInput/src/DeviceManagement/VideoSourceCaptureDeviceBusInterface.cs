/*
 * Defines the configuration bus interface type for video capture devices. It carries two
 * attributes: the device link string that live capture interfaces fill with the device identifier,
 * and the capture format.
 */
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement.Descriptors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Properties;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.DeviceManagement
{
    internal class VideoSourceCaptureDeviceBusInterface : IVideoSourceCaptureDeviceBusInterface
    {
        /// <summary>
        /// Default value given to the Capture Format attribute descriptor; one instance is shared
        /// by all bus interfaces.
        /// </summary>
        private static readonly IVideoCaptureFormat _initialCaptureFormat = new VideoCaptureFormat(0, 0, 0, VideoPixelFormat.RGB24);

        public IBusInterfaceType Type { get; }

        public IStringAttributeDescriptor AttributeIdentifier { get; } = new StringAttributeDescriptor("Device Link", Resources.SystemModelAttributeDescripton_VideoCapture_Identifier, null);

        public IVideoCaptureFormatAttributeDescriptor AttributeCaptureFormat { get; } = new VideoCaptureFormatAttributeDescriptor("Capture Format", Resources.SystemModelAttributeDescripton_VideoCapture_CaptureFormat, _initialCaptureFormat);

        public VideoSourceCaptureDeviceBusInterface(IBusInterfaceTypeFactory busInterfaceTypeFactory)
        {
            if (busInterfaceTypeFactory == null)
            {
                throw new System.ArgumentNullException(nameof(busInterfaceTypeFactory));
            }

            // The auto-property initializers have already run when the constructor body starts, so
            // both descriptors exist here; their order in this array is the order passed to the
            // factory.
            IAttributeDescriptorBase[] attributes = new IAttributeDescriptorBase[] { AttributeIdentifier, AttributeCaptureFormat };

            Type = busInterfaceTypeFactory.Create("VideoSourceDevice", attributes, null);
        }
    }
}
