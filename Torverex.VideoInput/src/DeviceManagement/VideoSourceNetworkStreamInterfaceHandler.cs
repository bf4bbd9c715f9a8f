namespace Torverex.VideoInput.DeviceManagement;
using Devices.Contracts.Internal.Configuration;
using Devices.Contracts.Internal.Configuration.Accessors;
using Devices.Contracts.Internal.Configuration.Types;
using Devices.Contracts.Internal.DeviceManagement;
using Devices.DeviceManagement;
using Devices.DeviceManagement.Handlers;
using Torverex.Contracts.Internal.Threading;
using System;
using System.Net;

internal class VideoSourceNetworkStreamInterfaceHandler : AddressBasedInterfaceHandler<IPAddress>
{
    private readonly VideoSourceNetworkStreamBusInterface _videoStreamBusInterface;
    private readonly VideoSourceInterfaceTypes _videoSourceInterfaceTypes;

    public VideoSourceNetworkStreamInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget,
        VideoSourceNetworkStreamBusInterface videoStreamBusInterface, VideoSourceInterfaceTypes videoSourceInterfaceTypes)
        : base(parent, synchronizationTarget)
    {
        if (videoStreamBusInterface == null)
            throw new ArgumentNullException(nameof(videoStreamBusInterface));

        if (videoSourceInterfaceTypes == null)
            throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));

        _videoStreamBusInterface = videoStreamBusInterface;
        _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
    }

    public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
    {
        // Without a network-stream bus interface there is nowhere to store an address, so no empty
        // value is offered.
        if (systemDevice.FindSoleInterface(_videoStreamBusInterface.Type) == null)
        {
            emptyAddress = null;
            return false;
        }

        // Gives the base class a non-null IPAddress as the empty value, one that IsEmptyOrDefault
        // recognises.
        emptyAddress = IPAddress.None;
        return true;
    }

    public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
    {
        var systemInterface = systemDevice.FindSoleInterface(_videoStreamBusInterface.Type);
        return systemInterface?.GetAttribute(_videoStreamBusInterface.AttributeIp);
    }

    protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out IPAddress address)
    {
        var busInterface = systemDevice.FindSoleInterface(_videoStreamBusInterface.Type);

        if (busInterface == null)
        {
            address = null;
            return false;
        }

        // Any stored value, including null or IPAddress.None, is returned with true; callers use
        // IsEmptyOrDefault to detect an unset address.
        address = busInterface.GetAttributeValue(_videoStreamBusInterface.AttributeIp);

        return true;
    }

    protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, IPAddress address)
    {
        var busInterface = systemDevice.FindSoleInterface(_videoStreamBusInterface.Type);

        if (busInterface == null)
            return false;

        busInterface.SetAttributeValue(_videoStreamBusInterface.AttributeIp, address);
        return true;
    }

    protected override bool IsEmptyOrDefault(IPAddress address)
    {
        return address == null || IPAddress.None.Equals(address);
    }

    protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
    {
        return _videoSourceInterfaceTypes.IsSupportedType(type);
    }
}
