/*
 * Contract for a per-kind device handler that can be registered with the devices manager. Setup
 * hands over the manager's shared lists and dictionaries of interfaces and endpoint devices. Each
 * later add, remove or address call returns a bool and reports its effects by appending to
 * caller-supplied lists of added, changed or removed interfaces and endpoint devices.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.DeviceManagement.Handlers
{
    public interface IDeviceHandler
    {
        /// <summary>
        /// Interfaces and endpoint devices each arrive as a list, a dictionary keyed by live device
        /// and a dictionary keyed by system device.
        /// </summary>
        void Setup(List<IManagedInterface> interfaces, Dictionary<ILiveDevice, IManagedInterface> interfacesAvailable, Dictionary<ISystemDevice, ManagedInterface> interfacesInShow, List<IManagedDevice> endpointDevices, Dictionary<ILiveDevice, ManagedDevice> endpointDevicesAvailable, Dictionary<ISystemDevice, ManagedDevice> endpointDevicesInShow);

        bool AddSystemDevice(ISystemDevice systemDevice, List<IManagedDevice> addedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> addedEndpointDevices, List<IManagedDevice> changedEndpointDevices);

        /// <summary>
        /// The out parameter must be assigned before the method returns normally, possibly to null.
        /// </summary>
        bool AddLiveDevice(LiveDevice liveDevice, ISystemDeviceType type, List<IManagedDevice> addedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> addedEndpointDevices, List<IManagedDevice> changedEndpointDevices, out ISystemDevice systemDeviceToAssign);

        bool AddVirtualLiveDevice(LiveDevice liveDevice, ISystemDevice systemDevice, List<IManagedDevice> addedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> addedEndpointDevices, List<IManagedDevice> changedEndpointDevices);

        bool RemoveSystemDevice(ISystemDevice systemDevice, List<IManagedDevice> removedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> removedEndpointDevices, List<IManagedDevice> changedEndpointDevices);

        bool RemoveLiveDevice(LiveDevice liveDevice, List<IManagedDevice> removedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> removedEndpointDevices, List<IManagedDevice> changedEndpointDevices);

        /// <summary>
        /// This method takes only the attribute. HandleAddressChanged also takes lists for added,
        /// changed and removed items of both kinds.
        /// </summary>
        bool HandleAddressChanging(AttributeAccessorBase attribute);

        bool HandleAddressChanged(AttributeAccessorBase attribute, List<IManagedDevice> addedInterfaces, List<IManagedDevice> changedInterfaces, List<IManagedDevice> removedInterfaces, List<IManagedDevice> addedEndpointDevices, List<IManagedDevice> changedEndpointDevices, List<IManagedDevice> removedEndpointDevices);

        bool MatchLiveDeviceToOfflineDevice(IManagedDevice managedLiveDevice, ISystemDevice systemDevice);

        bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);

        AttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

        /// <summary>
        /// The nullable result allows three answers: true, false or null.
        /// </summary>
        bool? IsAddressUnset(ISystemDevice systemDevice);
    }
}
