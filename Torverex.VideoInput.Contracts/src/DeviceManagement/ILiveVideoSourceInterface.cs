using System.Net;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// A live device that stands for a video source.
    /// </summary>
    public interface ILiveVideoSourceInterface
    {
        /// <summary>
        /// Gets the video source behind the live device.
        /// </summary>
        IRemoteVideoSourceDevice RemoteVideoSourceDevice { get; }
    }

    /// <summary>
    /// A live device that stands for a video source and is identified by a value of
    /// <typeparamref name="TIdentifierType"/>.
    /// </summary>
    /// <typeparam name="TIdentifierType">The type of the identifier.</typeparam>
    public interface ILiveVideoSourceInterface<TIdentifierType> : ILiveVideoSourceInterface
    {
        /// <summary>
        /// Gets the identifier of the device.
        /// </summary>
        TIdentifierType Identifier { get; }
    }

    /// <summary>
    /// A live device that stands for a video capture device, identified by its device identifier.
    /// </summary>
    public interface ILiveVideoSourceCaptureDeviceInterface : ILiveVideoSourceInterface<string>
    {
    }

    /// <summary>
    /// A live device that stands for a network video stream, identified by its IP address.
    /// </summary>
    public interface ILiveVideoSourceNetworkStreamInterface : ILiveVideoSourceInterface<IPAddress>
    {
    }
}
