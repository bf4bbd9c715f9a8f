/*
 * Internal face of the device manager. It holds managed interfaces and endpoint devices, adds and
 * removes system and live devices, matches live devices to system devices, and looks devices up by
 * live or system device. Changes are published through events, with IsMutedChanged paired to
 * SetMuted. Several members share their names with IDeviceHandler methods.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.DeviceManagement
{
  internal interface IDevicesManagerInternal
  {
    int InterfacesCount { get; }
    int EndpointDevicesCount { get; }

    event EventHandler<bool> IsMutedChanged;

    event EventHandler<ListChangedEventArgs<IManagedDeviceInternal>> InterfacesChanged;
    event EventHandler<ListChangedEventArgs<IManagedDeviceInternal>> EndpointDevicesChanged;

    bool IsMuted { get; }
    /// <summary>
    /// Takes a whole collection at once. SystemDevicesAdded likewise carries a collection of system
    /// devices in its ValueEventArgs.
    /// </summary>
    void AddSystemDevices(ICollection<ISystemDevice> devices);
    void AddVirtualLiveDevice(ILiveDevice liveDevice, ISystemDevice systemDevice);
    event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesAdded;
    void RemoveSystemDevices(ICollection<ISystemDevice> devices);
    event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesRemoved;
    /// <summary>
    /// Changing and Changed take the same attribute, forming the same pair that IDeviceHandler
    /// exposes.
    /// </summary>
    void HandleAddressChanging(IAttributeAccessorBase attribute);
    void HandleAddressChanged(IAttributeAccessorBase attribute);
    IManagedDeviceInternal GetManagedDevice(ISystemDevice systemDevice);
    void RegisterDeviceHandler(IDeviceHandler handler);

    IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

    bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);
    IManagedInterfaceInternal[] GetInterfaces();
    IManagedDeviceInternal[] GetEndpointDevices();

    IManagedDeviceInternal GetManagedAvailableEndpointDevice(ILiveDevice liveDevice);

    IManagedDeviceInternal GetManagedEndpointDevice(ILiveDevice liveDevice);

    /// <summary>
    /// These two lookups resolve links: from an attached endpoint device to its controller, and
    /// from an ILiveBusInterface to a managed device.
    /// </summary>
    IManagedDeviceInternal GetConnectedController(IManagedDeviceInternal attachedEndpointDevice);
    IManagedDeviceInternal GetConnectedLiveDevice(ILiveBusInterface endpointBusInterface);

    IManagedInterfaceInternal GetManagedInterface(ILiveDevice liveDevice);

    bool MatchLiveDeviceToSystemDevice(IManagedDeviceInternal managedDevice, ISystemDevice systemDevice);
    void RemoveFromShow(IManagedDeviceInternal device);
    /// <summary>
    /// desiredId is a Guid that the caller supplies for the device being connected.
    /// </summary>
    void ConnectToShow(IManagedDeviceInternal device, Guid desiredId);
    void SetMuted(bool mute);
    void AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type);
    void RemoveLiveDevice(ILiveDevice liveDevice);

    ILiveENet2InterfaceSympholight[] GetSympholightInstances();
  }
}
