/*
 * Wraps a remote capture device as a live device interface keyed by its string identifier and ties
 * it to one system device in the configuration model. The constructor copies the remote device's
 * identifier. AssignSystemDevice writes that identifier into the "Device Link" attribute of the
 * system device's interface of the capture bus type. The binding holds until RemoveSystemDevice
 * clears it.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.DeviceManagement
{
    internal class LiveVideoSourceCaptureDeviceInterface : LiveVideoSourceInterface<string>, ILiveVideoSourceCaptureDeviceInterface
    {
        private readonly IVideoSourceCaptureDeviceBusInterface _videoSourceCaptureDeviceBusInterface;

        private ISystemDevice _systemDevice;

        public LiveVideoSourceCaptureDeviceInterface(IDevicesManager owner, LiveDeviceType deviceType, IRemoteVideoSourceCaptureDevice remoteDevice, IVideoSourceCaptureDeviceBusInterface videoSourceCaptureDeviceBusInterface)
            : base(owner, deviceType, remoteDevice)
        {
            // The base constructor runs before these checks, so it has already rejected a null
            // remoteDevice with the same exception type.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (remoteDevice == null)
            {
                throw new ArgumentNullException(nameof(remoteDevice));
            }

            if (videoSourceCaptureDeviceBusInterface == null)
            {
                throw new ArgumentNullException(nameof(videoSourceCaptureDeviceBusInterface));
            }

            Identifier = remoteDevice.Identifier;

            _videoSourceCaptureDeviceBusInterface = videoSourceCaptureDeviceBusInterface;
        }

        /// <summary>
        /// Online means a remote device is attached and reports a non-empty identifier; a null or
        /// empty identifier counts as offline.
        /// </summary>
        public override bool IsOnline => RemoteVideoSourceDevice != null && !string.IsNullOrEmpty(((IRemoteVideoSourceCaptureDevice)RemoteVideoSourceDevice).Identifier);

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Assigning the same instance again is allowed and rewrites the attribute; a different
            // instance is rejected until RemoveSystemDevice has cleared the binding.
            if (_systemDevice != null && systemDevice != _systemDevice)
            {
                throw new ArgumentException("This interface is configured for a different system device.", nameof(systemDevice));
            }

            _systemDevice = systemDevice;

            // When FindSoleInterface returns null, no attribute is written, yet _systemDevice has
            // already been set above.
            IAttributedElement attributeElement = systemDevice.FindSoleInterface(_videoSourceCaptureDeviceBusInterface.Type);

            attributeElement?.SetAttributeValue<string>(_videoSourceCaptureDeviceBusInterface.AttributeIdentifier, Identifier);
        }

        public override void RemoveSystemDevice()
        {
            _systemDevice = null;
        }
    }
}
