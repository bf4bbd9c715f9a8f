/*
 * Lets the address-based handler base class read and write a capture device's address. The address
 * is a string kept in the identifier attribute of the device's capture-device bus interface. Each
 * method looks up the sole bus interface of that type and reports failure, with null results, when
 * there is none. The empty address is the empty string, and IsEmptyOrDefault counts both null and
 * empty as empty, so the value from GetEmptyAddress reads back as unset. Supported system device
 * types come from VideoSourceInterfaceTypes.
 */
namespace Torverex.VideoInput.DeviceManagement;
using Devices.Contracts.Internal.Configuration;
using Devices.Contracts.Internal.Configuration.Accessors;
using Devices.Contracts.Internal.DeviceManagement;
using Devices.DeviceManagement;
using Devices.DeviceManagement.Handlers;
using Torverex.Contracts.Internal.Threading;
using System;

internal class VideoSourceCaptureDeviceInterfaceHandler : AddressBasedInterfaceHandler<string>
{
    private readonly VideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;
    private readonly VideoSourceInterfaceTypes _videoSourceInterfaceTypes;

    public VideoSourceCaptureDeviceInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget,
        VideoSourceCaptureDeviceBusInterface captureDeviceBusInterface, VideoSourceInterfaceTypes videoSourceInterfaceTypes)
        : base(parent, synchronizationTarget)
    {
        if (captureDeviceBusInterface == null)
            throw new ArgumentNullException(nameof(captureDeviceBusInterface));

        if (videoSourceInterfaceTypes == null)
            throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));

        _captureDeviceBusInterface = captureDeviceBusInterface;
        _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
    }

    public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
    {
        // Without a capture bus interface there is nowhere to store an address, so no empty value
        // is offered.
        if (systemDevice.FindSoleInterface(_captureDeviceBusInterface.Type) == null)
        {
            emptyAddress = null;
            return false;
        }

        emptyAddress = string.Empty;
        return true;
    }

    public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
    {
        // The null-conditional call means a device without the bus interface gives a null
        // attribute instead of throwing.
        return systemDevice.FindSoleInterface(_captureDeviceBusInterface.Type)?.GetAttribute(_captureDeviceBusInterface.AttributeIdentifier);
    }

    protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address)
    {
        var busInterface = systemDevice.FindSoleInterface(_captureDeviceBusInterface.Type);

        if (busInterface == null)
        {
            address = null;
            return false;
        }

        // Returns true with whatever the attribute holds, even an empty value; IsEmptyOrDefault is
        // what tells an unset address apart.
        address = busInterface.GetAttributeValue(_captureDeviceBusInterface.AttributeIdentifier);
        return true;
    }

    protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address)
    {
        var busInterface = systemDevice.FindSoleInterface(_captureDeviceBusInterface.Type);

        if (busInterface == null)
            return false;

        // Returns true once the value is written, whether or not the address is empty.
        busInterface.SetAttributeValue(_captureDeviceBusInterface.AttributeIdentifier, address);
        return true;
    }

    protected override bool IsEmptyOrDefault(string address)
    {
        return string.IsNullOrEmpty(address);
    }

    protected override bool IsSystemDeviceTypeSupported(Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType type)
    {
        return _videoSourceInterfaceTypes.IsSupportedType(type);
    }
}
