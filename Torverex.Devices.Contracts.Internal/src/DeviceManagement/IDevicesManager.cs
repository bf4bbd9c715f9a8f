using System;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Represents the complete set of all devices. Top level class that can be consulted.
    /// </summary>
    public interface IDevicesManager
    {
        /// <summary>
        /// The number of endpoint devices the manager holds.
        /// </summary>
        int EndpointDevicesCount { get; }

        bool IsMuted { get; }

        event EventHandler<bool> IsMutedChanged;

        /// <summary>
        /// This event is raised when the set of either configured (system) or live (actually attached) Ethernet interfaces has changed.
        /// </summary>
        /// <remarks>We needed an event just for interfaces since they have to be available at the time ShowProjectActivated(project) is raised.</remarks>
        event EventHandler<ListChangedEventArgs<IManagedDevice>> InterfacesChanged;

        event EventHandler<ListChangedEventArgs<IManagedDevice>> EndpointDevicesChanged;

        /// <summary>
        /// This event is raised when a new Live Device is added in the DeviceManager, after the call to AddLiveDevice().
        /// </summary>
        event EventHandler<ValueEventArgs<ILiveDevice>> LiveDeviceAdded;

        /// <summary>
        /// This event is raised when a live device is removed in the DeviceManager, after the call to RemoveLiveDevice().
        /// </summary>
        event EventHandler<ValueEventArgs<ILiveDevice>> LiveDeviceRemoved;

        event EventHandler SympholightInstancesChanged;

        /// <summary>
        /// Changes the muted state that IsMuted reports and that IsMutedChanged signals.
        /// </summary>
        void SetMuted(bool mute);

        IManagedDevice GetManagedDevice(ISystemDevice systemDevice);

        /// <summary>
        /// Get the address accessor for a given device.
        /// </summary>
        /// <param name="systemDevice">The device to get the address of.</param>
        /// <returns>An address accessor for the device. Null if the device type has no address or the device is invalid.</returns>
        IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

        /// <summary>
        /// Get an address not present in the system for the given device.
        /// </summary>
        /// <param name="systemDevice">The device to get the address of.</param>
        /// <param name="emptyAddress">An address corresponding to the given device which isn't already in the system.</param>
        /// <returns>False if the address cannot be evaluated. True otherwise.</returns>
        bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);

        /// <summary>
        /// Returns arrays, so callers get a separate array per call.
        /// </summary>
        IManagedInterface[] GetInterfaces();

        IManagedDevice[] GetEndpointDevices();

        IManagedDevice[] GetAllDevicesInShow();

        /// <summary>
        /// Two lookups for endpoint devices by live device: one for available devices, one for all
        /// endpoints.
        /// </summary>
        IManagedDevice GetManagedAvailableEndpointDevice(ILiveDevice liveDevice);

        IManagedDevice GetManagedEndpointDevice(ILiveDevice liveDevice);

        /// <summary>
        /// Finds the controller that an endpoint device is attached to.
        /// </summary>
        IManagedDevice GetConnectedController(IManagedDevice attachedEndpointDevice);
        
        IManagedInterface GetManagedInterface(ILiveDevice liveDevice);

        /// <summary>
        /// Returns whether the live device of managedDevice was matched to the system device.
        /// </summary>
        bool MatchLiveDeviceToSystemDevice(IManagedDevice managedDevice, ISystemDevice systemDevice);

        /// <summary>
        /// The system device type is supplied together with the live device.
        /// </summary>
        void AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type);

        void RemoveLiveDevice(ILiveDevice liveDevice);

        /// <summary>
        /// Sympholight instances are tracked separately from live devices, with their own change
        /// event.
        /// </summary>
        void AddSympholightInstance(ILiveENet2InterfaceSympholight instance);

        void RemoveSympholightInstance(ILiveENet2InterfaceSympholight instance);

        ILiveENet2InterfaceSympholight[] GetSympholightInstances();
    }
}
