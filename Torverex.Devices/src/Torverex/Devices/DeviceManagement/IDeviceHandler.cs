/*
 * Handler that the devices manager accepts through RegisterDeviceHandler. Setup gives it the
 * manager's interface and endpoint-device collections, each as a list plus two maps: one keyed by
 * ILiveDevice and one keyed by ISystemDevice. Each add, remove and address-change method reports
 * its effect by appending to lists the caller supplies, so one call can report several kinds of
 * change at once.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
  internal interface IDeviceHandler
  {
    void Setup(
      List<IManagedInterfaceInternal> interfaces, Dictionary<ILiveDevice, IManagedInterfaceInternal> interfacesAvailable,
      Dictionary<ISystemDevice, IManagedInterfaceInternal> interfacesInShow,
      List<IManagedDeviceInternal> endpointDevices, Dictionary<ILiveDevice, IManagedDeviceInternal> endpointDevicesAvailable,
      Dictionary<ISystemDevice, IManagedDeviceInternal> endpointDevicesInShow);

    /// <summary>
    /// The four lists separate interfaces from endpoint devices, and new entries from changed ones.
    /// The remove methods use the same shape with removed lists.
    /// </summary>
    bool AddSystemDevice(ISystemDevice systemDevice,
      List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices);

    /// <summary>
    /// Besides filling the lists, this method hands back a system device through the out parameter
    /// systemDeviceToAssign.
    /// </summary>
    bool AddLiveDevice(ILiveDevice liveDevice,
      ISystemDeviceType type,
      List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices,
    out ISystemDevice systemDeviceToAssign);

    bool AddVirtualLiveDevice(
      ILiveDevice liveDevice,
      ISystemDevice systemDevice,
      List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices);

    bool RemoveSystemDevice(ISystemDevice systemDevice,
      List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices);

    bool RemoveLiveDevice(ILiveDevice liveDevice,
      List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices);

    bool HandleAddressChanging(IAttributeAccessorBase attribute);

    /// <summary>
    /// Only the Changed half reports results. It uses six lists because an address change can add,
    /// change or remove both interfaces and endpoint devices.
    /// </summary>
    bool HandleAddressChanged(IAttributeAccessorBase attribute,
      List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices, List<IManagedDeviceInternal> removedEndpointDevices);

    bool MatchLiveDeviceToOfflineDevice(IManagedDeviceInternal managedLiveDevice, ISystemDevice systemDevice);

    bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);
    IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

    /// <summary>
    /// The nullable result gives a third answer besides true and false.
    /// </summary>
    bool? IsAddressUnset(ISystemDevice systemDevice);
  }
}
