using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;

namespace A
{
    /// <summary>
    /// The members of <see cref="IDevicesManagerInternal"/> that the devices manager holds under other names.
    /// </summary>
    internal sealed partial class DevicesManager
    {
        #region IDevicesManagerInternal
        event EventHandler<ListChangedEventArgs<IManagedDeviceInternal>> IDevicesManagerInternal.InterfacesChanged
        {
            add { ManagedInterfacesChanged += value; }
            remove { ManagedInterfacesChanged -= value; }
        }

        event EventHandler<ListChangedEventArgs<IManagedDeviceInternal>> IDevicesManagerInternal.EndpointDevicesChanged
        {
            add { ManagedEndpointsChanged += value; }
            remove { ManagedEndpointsChanged -= value; }
        }

        event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> IDevicesManagerInternal.SystemDevicesAdded
        {
            add { UnknownDevicesIdentified += value; }
            remove { UnknownDevicesIdentified -= value; }
        }

        event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> IDevicesManagerInternal.SystemDevicesRemoved
        {
            add { KnownDevicesReset += value; }
            remove { KnownDevicesReset -= value; }
        }

        void IDevicesManagerInternal.AddSystemDevices(ICollection<ISystemDevice> devices) => OnSystemDevicesResolved(devices);

        void IDevicesManagerInternal.RemoveSystemDevices(ICollection<ISystemDevice> devices) => OnSystemDevicesUnresolved(devices);

        void IDevicesManagerInternal.HandleAddressChanging(IAttributeAccessorBase attribute) => OnAttributeValueChanged(attribute);

        void IDevicesManagerInternal.HandleAddressChanged(IAttributeAccessorBase attribute) => OnElementAdded(attribute);

        void IDevicesManagerInternal.RegisterDeviceHandler(IDeviceHandler handler) => RegisterAdapter(handler);

        IManagedInterfaceInternal[] IDevicesManagerInternal.GetInterfaces() => GetAllManagedInterfaces();

        IManagedDeviceInternal[] IDevicesManagerInternal.GetEndpointDevices() => GetAllEndpoints();

        IManagedDeviceInternal IDevicesManagerInternal.GetManagedAvailableEndpointDevice(ILiveDevice liveDevice) => LookupAvailableEndpoint(liveDevice);

        IManagedDeviceInternal IDevicesManagerInternal.GetManagedEndpointDevice(ILiveDevice liveDevice) => LookupEndpoint(liveDevice);

        IManagedDeviceInternal IDevicesManagerInternal.GetConnectedController(IManagedDeviceInternal attachedEndpointDevice) => LookupController(attachedEndpointDevice);

        IManagedDeviceInternal IDevicesManagerInternal.GetConnectedLiveDevice(ILiveBusInterface endpointBusInterface) => LookupLiveController(endpointBusInterface);

        IManagedInterfaceInternal IDevicesManagerInternal.GetManagedInterface(ILiveDevice liveDevice) => LookupInterface(liveDevice);

        bool IDevicesManagerInternal.MatchLiveDeviceToSystemDevice(IManagedDeviceInternal managedDevice, ISystemDevice systemDevice) => MatchManagedDevice(managedDevice, systemDevice);

        void IDevicesManagerInternal.RemoveFromShow(IManagedDeviceInternal device) => RemoveDevice(device);

        void IDevicesManagerInternal.ConnectToShow(IManagedDeviceInternal device, Guid desiredId) => CreateSystemDevice(device, desiredId);
        #endregion
    }
}
