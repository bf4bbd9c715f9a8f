/*
 * Wraps a remote network stream device as a live interface keyed by the IP address of its remote
 * network interface. It writes that address into the IP attribute of a system device's interface
 * of the network stream bus type. It keeps no reference to the system device, so assignment is not
 * tied to one device and removal does nothing.
 */
using System;
using System.Net;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.VideoInput.DeviceManagement
{
    internal class LiveVideoSourceNetworkStreamInterface : LiveVideoSourceInterface<IPAddress>, ILiveVideoSourceNetworkStreamInterface
    {
        private readonly IVideoSourceNetworkStreamBusInterface _videoSourceBusInterface;

        public LiveVideoSourceNetworkStreamInterface(IDevicesManager owner, LiveDeviceType deviceType, IRemoteVideoSourceNetworkStreamDevice remoteDevice, IVideoSourceNetworkStreamBusInterface videoSourceBusInterface)
            : base(owner, deviceType, remoteDevice)
        {
            // The base constructor has already thrown on a null remoteDevice, but a null network
            // interface or address leaves Identifier null.
            Identifier = remoteDevice?.RemoteNetworkInterface?.Address;

            if (videoSourceBusInterface == null)
            {
                throw new ArgumentNullException(nameof(videoSourceBusInterface));
            }

            _videoSourceBusInterface = videoSourceBusInterface;
        }

        public override bool IsOnline => ((IRemoteVideoSourceNetworkStreamDevice)RemoteVideoSourceDevice)?.RemoteNetworkInterface?.Address is IPAddress address && !address.Equals(IPAddress.None) && !address.Equals(IPAddress.Any);

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            IAttributedElement attributedElement = systemDevice.FindSoleInterface(_videoSourceBusInterface.Type);
            attributedElement?.SetAttributeValue<IPAddress>(_videoSourceBusInterface.AttributeIp, Identifier);
        }

        public override void RemoveSystemDevice()
        {
        }
    }
}
