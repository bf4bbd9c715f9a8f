/*
 * Chooses which functional video-source object to build for a system device, based on the kind of
 * live device behind it. Only a live capture device whose system device has the capture-device
 * type yields an object, a VideoSourceCaptureDeviceInterface; other pairs that reach the end
 * return null.
 */
namespace Torverex.VideoInput.DeviceManagement.Types;
using Contracts.DeviceManagement;
using Devices.Contracts.Internal.Configuration;
using Devices.Contracts.Internal.DeviceManagement;
using Devices.Contracts.Internal.Interfaces;
using System;

internal sealed class VideoSourceFunctionalInterfaceFactory : IFunctionalInterfaceFactory<IVideoSourceInterface>
{
    private readonly VideoSourceInterfaceTypes _types;
    private readonly IVideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;
    private readonly IVideoSourceNetworkStreamBusInterface _networkSourceBusInterface;

    /// <summary>
    /// All three dependencies are checked up front, so a null argument fails at construction rather
    /// than on a later call.
    /// </summary>
    public VideoSourceFunctionalInterfaceFactory(VideoSourceInterfaceTypes types, IVideoSourceCaptureDeviceBusInterface captureDeviceBusInterface, IVideoSourceNetworkStreamBusInterface networkSourceBusInterface)
    {
        if (types == null)
            throw new ArgumentNullException(nameof(types));

        if (captureDeviceBusInterface == null)
            throw new ArgumentNullException(nameof(captureDeviceBusInterface));

        if (networkSourceBusInterface == null)
            throw new ArgumentNullException(nameof(networkSourceBusInterface));

        _types = types;
        _captureDeviceBusInterface = captureDeviceBusInterface;
        _networkSourceBusInterface = networkSourceBusInterface;
    }

    public IVideoSourceInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
    {
        if (liveDevice is ILiveVideoSourceCaptureDeviceInterface)
        {
            // A capture live device paired with a system device of another type is not an error;
            // it falls through to null, like an unknown live device.
            if (systemDevice.Type == _types.CaptureDeviceInterfaceType)
                return new VideoSourceCaptureDeviceInterface(_captureDeviceBusInterface, systemDevice, liveDevice);
        }
        else if (liveDevice is ILiveVideoSourceNetworkStreamInterface)
        {
            throw new NotImplementedException("SPOUT not implemented");
        }

        // Null tells the caller that this factory builds nothing for the pair.
        return null;
    }
}
