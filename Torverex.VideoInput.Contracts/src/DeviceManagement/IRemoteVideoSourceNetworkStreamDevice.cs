using System.Net;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// A video source that receives its frames as a network stream.
    /// </summary>
    public interface IRemoteVideoSourceNetworkStreamDevice : IRemoteVideoSourceDevice
    {
        /// <summary>
        /// Gets the network end point the stream comes from.
        /// </summary>
        IPEndPoint RemoteNetworkInterface { get; }
    }
}
