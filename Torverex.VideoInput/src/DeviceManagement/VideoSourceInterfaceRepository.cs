/*
 * Tracks the system's functional video-source interfaces and keeps them in step with their
 * devices' bus interfaces. Each interface is enabled as it is added and disabled as it is removed.
 * Attribute changes on a capture-device or network-stream bus interface are forwarded to the
 * functional interface registered for the owning device.
 */
namespace Torverex.VideoInput.DeviceManagement;
using Contracts.DeviceManagement;
using Devices.Contracts.Internal.Configuration;
using Devices.Contracts.Internal.Configuration.Accessors;
using Devices.Contracts.Internal.DeviceManagement;
using Devices.Contracts.Internal.Interfaces;
using Devices.Interfaces;
using System;
using Types;

internal class VideoSourceInterfaceRepository : FunctionalInterfaceRepository<IVideoSourceInterface>, IVideoSourceInterfaceRepository, IFunctionalInterfaceRepository<IVideoSourceInterface>
{
    private readonly IVideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;
    private readonly IVideoSourceNetworkStreamBusInterface _networkSourceBusInterface;

    public VideoSourceInterfaceRepository(IVideoSourceCaptureDeviceBusInterface captureDeviceBusInterface, IVideoSourceNetworkStreamBusInterface networkSourceBusInterface, ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
        : base(systemModel, devicesManager, functionalInterfaceProvider)
    {
        if (captureDeviceBusInterface == null)
            throw new ArgumentNullException(nameof(captureDeviceBusInterface));

        if (networkSourceBusInterface == null)
            throw new ArgumentNullException(nameof(networkSourceBusInterface));

        _captureDeviceBusInterface = captureDeviceBusInterface;
        _networkSourceBusInterface = networkSourceBusInterface;
    }

    protected override void OnInterfaceAdded(IVideoSourceInterface @interface)
    {
        // Enabled is switched before the base class handles the add, so the interface is already
        // active when that handling runs.
        @interface.Enabled = true;
        base.OnInterfaceAdded(@interface);
    }

    protected override void OnInterfaceRemoved(IVideoSourceInterface @interface)
    {
        // Likewise, the interface is disabled before the base class handles the removal.
        @interface.Enabled = false;
        base.OnInterfaceRemoved(@interface);
    }

    protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
    {
        // The base handling runs first, for every attribute, before the video-specific forwarding
        // below.
        base.OnAttributeChanged(attribute);

        if (attribute.Owner.Type == _captureDeviceBusInterface.Type || attribute.Owner.Type == _networkSourceBusInterface.Type)
        {
            // An owner of a matching type that is not a bus interface has no device to look up, so
            // the change is dropped.
            if (attribute.Owner is not IBusInterface busInterface)
                return;

            IVideoSourceInterface functionalInterface;

            // The map is read under the lock, but the update call that follows runs after the lock
            // is released.
            lock (_interfaces)
                _interfaces.TryGetValue(busInterface.Device, out functionalInterface);

            (functionalInterface as VideoSourceInterface)?.UpdateFromBusInterface(attribute);
        }
    }
}
