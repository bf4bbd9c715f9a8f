/*
 * Builds video source descriptors, either from a given name and identifier or by reading a
 * configured system device. For a device, the identifier comes from its capture-device bus
 * interface when it has one, otherwise from the IP attribute of its network-stream bus interface.
 * The interface types and attribute keys come from the injected IVideoSourceInterfaceTypes.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.SourcesManagement;

namespace Torverex.VideoInput.Providers
{
	internal class VideoSourceDescriptorProvider : IVideoSourceDescriptorProvider
    {
        private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;

        public VideoSourceDescriptorProvider(IVideoSourceInterfaceTypes videoSourceInterfaceTypes)
        {
            if (videoSourceInterfaceTypes == null) throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));

            _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
        }

        public IVideoSourceDescriptor Create(string name, string identifier)
        {
            return new VideoSourceDescriptor(name, identifier);
        }

        public IVideoSourceDescriptor CreateFromSystemDevice(ISystemDevice systemDevice)
        {
            if (systemDevice == null)
            {
                // A missing device yields no descriptor rather than an exception, so callers can
                // filter on null.
                return null;
            }

            var deviceName = systemDevice.Name;
            var deviceIdentifier = string.Empty;

            var busInterface = systemDevice.FindSoleInterface(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.Type);
            if (busInterface != null)
            {
                deviceIdentifier =
                    busInterface.GetAttributeValue(_videoSourceInterfaceTypes.CaptureDeviceBusInterface
                        .AttributeIdentifier);
            }
            else
            {
                // The network-stream interface is read only when no capture-device interface
                // exists; its IP value is converted to text, so a null value leaves the identifier
                // null.
                busInterface = systemDevice.FindSoleInterface(_videoSourceInterfaceTypes.NetworkStreamBusInterface.Type);
                if (busInterface != null)
                {
                    deviceIdentifier =
                        busInterface.GetAttributeValue(_videoSourceInterfaceTypes.NetworkStreamBusInterface
                            .AttributeIp)?.ToString();
                }
            }

            // Null is returned only when the chosen attribute value was null; a device with
            // neither interface still gets a descriptor carrying the initial empty identifier.
            return deviceIdentifier == null ? null : new VideoSourceDescriptor(deviceName, deviceIdentifier);
        }
	}
}
