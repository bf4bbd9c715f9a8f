/*
 * Wraps a remote capture device as a functional video source and keeps it in step with the capture
 * format stored on the device's bus interface. UpdateFromBusInterface applies attribute changes
 * passed in from outside. Enabling the interface runs InitializeDevice, which either pushes the
 * stored format to the device or, when none is valid, writes a default into the bus attribute.
 */
namespace Torverex.VideoInput.DeviceManagement.Types;
using Contracts;
using Contracts.DeviceManagement;
using Devices.Contracts.Internal.Configuration;
using Devices.Contracts.Internal.Configuration.Accessors;
using Devices.Contracts.Internal.DeviceManagement;
using System;
using System.Collections.ObjectModel;
using VideoInput.Extensions;

/// <summary>
/// Functional interface for a capture device; the live interface's remote device must be an
/// IRemoteVideoSourceCaptureDevice or the constructor's cast throws.
/// </summary>
internal class VideoSourceCaptureDeviceInterface : VideoSourceInterface, IVideoSourceCaptureDeviceInterface
{
    private readonly IVideoSourceCaptureDeviceBusInterface _videoSourceCaptureDeviceBusInterface;
    /// <summary>
    /// Has the same name as the base field, so inside this class it hides that field and gives it
    /// the narrower capture-device type.
    /// </summary>
    private readonly IRemoteVideoSourceCaptureDevice _remoteDevice;

    public VideoSourceCaptureDeviceInterface(IVideoSourceCaptureDeviceBusInterface videoSourceCaptureDeviceBusInterface,
        ISystemDevice systemDevice, ILiveDevice liveInterface)
        : base(systemDevice, liveInterface)
    {
        _videoSourceCaptureDeviceBusInterface = videoSourceCaptureDeviceBusInterface;
        // Reads the base class's field explicitly, because the unqualified name now refers to this
        // class's own field.
        _remoteDevice = (IRemoteVideoSourceCaptureDevice) base._remoteDevice;
    }

    public ReadOnlyCollection<IVideoCaptureFormat> SupportedCaptureFormats => _remoteDevice.SupportedCaptureFormats;

    public IVideoCaptureFormat CaptureFormat
    {
        get => _remoteDevice.CaptureFormat;
        set
        {
            // A rejected format is logged and dropped rather than thrown. Callers such as
            // UpdateFromBusInterface and InitializeDevice then carry on, and the getter keeps
            // reporting the device's current format.
            try
            {
                _remoteDevice.CaptureFormat = value;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
            }
        }
    }

    public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
    {
        // Only the capture-format attribute is handled here; any other attribute of the bus
        // interface is ignored.
        if (attribute.Descriptor == _videoSourceCaptureDeviceBusInterface.AttributeCaptureFormat)
            CaptureFormat = ((IAttributeAccessor<IVideoCaptureFormat>)attribute).Value;
    }

    protected override void OnEnabledChanged(bool newEnabledState)
    {
        // Disabling does nothing here; only a switch to enabled re-reads the stored format.
        if (newEnabledState)
            InitializeDevice();
    }

    private void InitializeDevice()
    {
        var busInterface = Device.FindSoleInterface(_videoSourceCaptureDeviceBusInterface.Type);

        if (busInterface != null)
        {
            var captureFormat = busInterface.GetAttributeValue(_videoSourceCaptureDeviceBusInterface.AttributeCaptureFormat);

            // With no valid stored format, the default is written into the bus attribute, not onto
            // the device. It reaches the device only when that attribute change is passed back
            // into UpdateFromBusInterface.
            if (!captureFormat.IsValid)
            {
                var defaultFormat1080P = _remoteDevice.SupportedCaptureFormats.GetBestMatchedFormat(1920, 1080, 30);

                // The lookup can return null or an invalid format, and in that case the attribute
                // is left as it was.
                if (defaultFormat1080P != null && defaultFormat1080P.IsValid)
                    busInterface.SetAttributeValue(_videoSourceCaptureDeviceBusInterface.AttributeCaptureFormat, defaultFormat1080P);
            }
            else
                CaptureFormat = captureFormat;
        }
    }
}
