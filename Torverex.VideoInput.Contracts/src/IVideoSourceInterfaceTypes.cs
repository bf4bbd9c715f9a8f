using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts.DeviceManagement;

namespace Torverex.VideoInput.Contracts
{
    /// <summary>
    /// The device and bus interface types under which video sources stand in the system model.
    /// </summary>
    public interface IVideoSourceInterfaceTypes
    {
        /// <summary>
        /// Gets the system device type of a video capture device.
        /// </summary>
        ISystemDeviceType CaptureDeviceInterfaceType { get; }

        /// <summary>
        /// Gets the bus interface of a video capture device.
        /// </summary>
        IVideoSourceCaptureDeviceBusInterface CaptureDeviceBusInterface { get; }

        /// <summary>
        /// Gets the bus interface of a network video stream.
        /// </summary>
        IVideoSourceNetworkStreamBusInterface NetworkStreamBusInterface { get; }

        /// <summary>
        /// Tells whether the given system device type is a video source.
        /// </summary>
        /// <param name="type">The system device type.</param>
        /// <returns><c>true</c> if devices of the type are video sources; otherwise <c>false</c>.</returns>
        bool IsSupportedType(ISystemDeviceType type);
    }
}
