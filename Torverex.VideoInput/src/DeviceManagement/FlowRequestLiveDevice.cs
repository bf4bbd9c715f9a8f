using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement;

namespace Torverex.VideoInput.DeviceManagement
{
    /// <summary>
    /// The live device a requested network video stream (a flow from a remote sender) gets. It is
    /// keyed by the sender's IP address and counts as a video input; whether it is online follows
    /// the address of the stream, so a stream without a usable address reports itself offline.
    /// The module registers it per dependency: the stream's remote device is passed when it is
    /// resolved, the owner and the bus interface come from the container.
    /// </summary>
    internal class FlowRequestLiveDevice : LiveVideoSourceNetworkStreamInterface
    {
        public FlowRequestLiveDevice(IDevicesManager owner, IRemoteVideoSourceNetworkStreamDevice remoteDevice, IVideoSourceNetworkStreamBusInterface videoSourceBusInterface)
            : base(owner, LiveDeviceType.VideoInput, remoteDevice, videoSourceBusInterface)
        {
        }
    }
}
