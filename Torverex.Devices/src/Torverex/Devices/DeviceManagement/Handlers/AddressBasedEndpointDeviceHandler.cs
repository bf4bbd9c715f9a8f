using System.Collections.Generic;

using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using A;

namespace Torverex.Devices.DeviceManagement.Handlers
{
    /// <summary>
    /// <para>
    /// This is an abstract class that implements the <see cref="IDeviceHandler"/> interface to manage endpoint (the
    /// final device other devices are addressing to) devices. All the endpoint devices that are attached to bus
    /// interfaces are addressed, which means there is an <typeparamref name="TAddressType"/> type address object that
    /// uniquely identifies the endpoint device compared to other endpoint devices that are attached to the same bus
    /// interface.
    /// </para>
    /// <para>
    /// There is always at most one system device on a bus interface that is the bus master. This means if there are
    /// more system devices of the same type on the same bus and all of them have exactly the same bus connection
    /// properties, then there is at most one system device that is going to be used to manage live devices on the bus.
    /// The other system device (if any) would be removed from the show just after adding it, because it would be
    /// detected as a duplicate device.
    /// </para>
    /// <para>
    /// The address of a bus interface should be unique among all the bus connections on the same bus.
    /// </para>
    /// </summary>
    /// <typeparam name="TAddressType">
    /// The type of the addresses of the handled endpoint devices.
    /// </typeparam>
    internal abstract class AddressBasedEndpointDeviceHandler<TAddressType> : IDeviceHandler
    {
        #region Private fields

        /// <summary>
        /// The <see cref="DevicesManager"/> object that is added this handler. All the managed devices and interfaces
        /// are managed by this instance.
        /// </summary>
        protected readonly IDevicesManagerInternal _parent;

        /// <summary>
        /// The synchronization target that is used to protect any modification to the device management objects.
        /// </summary>
        private readonly ISynchronizationTarget synchronizationTarget;

        /// <summary>
        /// Contains the <see cref="ManagedDevice"/> objects corresponding to the handled endpoint devices that have
        /// allocated addresses organized in a way that they can be found using the address of the corresponding
        /// endpoint device.
        /// </summary>
        private readonly Dictionary<TAddressType, ManagedDevice> managedDevicesMap = new Dictionary<TAddressType, ManagedDevice>();

        /// <summary>
        /// A reference to the list of all the endpoint devices in the <see cref="DevicesManager"/> that was added this
        /// handler.
        /// </summary>
        private List<IManagedDeviceInternal> endpointDevices = new List<IManagedDeviceInternal>();

        /// <summary>
        /// A reference to the dictionary of all the available live endpoint devices in the <see cref="DevicesManager"/>
        /// that was added this handler.
        /// </summary>
        private Dictionary<ILiveDevice, IManagedDeviceInternal> endpointDevicesAvailable = new Dictionary<ILiveDevice, IManagedDeviceInternal>();

        /// <summary>
        /// A reference to the dictionary of all the registered endpoint devices in the <see cref="DevicesManager"/>
        /// that was added this handler.
        /// </summary>
        private Dictionary<ISystemDevice, IManagedDeviceInternal> endpointDevicesInShow = new Dictionary<ISystemDevice, IManagedDeviceInternal>(new SystemDeviceEqualityComparer());

        #endregion

        #region Protected abstract methods

        /// <summary>
        /// Reports the address value that counts as unset for this handler's devices, boxed as an
        /// object. Returns false when the system device has no address of this handler's kind, and
        /// emptyAddress is then meaningless.
        /// </summary>
        public abstract bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);

        /// <summary>
        /// Gets the address attribute of the specified system device, if it has one.
        /// </summary>
        /// <param name="systemDevice">
        /// The system device whose address attribute is going to be get.
        /// </param>
        /// <returns>
        /// <para>
        /// The address attribute of the specified system device if there is one.
        /// </para>
        /// <para>
        /// <b>-or-</b>
        /// </para>
        /// <para>
        /// <see langword="null"/> if the specified system device does not have an address attribute.
        /// </para>
        /// </returns>
        public abstract IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

        /// <summary>
        ///     Returns the address of the live device or the configured system device, if one such exists.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        /// <param name="address">The address.</param>
        /// <returns><c>true</c> if the specified system device has an address, <c>false</c> otherwise.</returns>
        protected abstract bool GetAddressForSystemDevice(ISystemDevice systemDevice, out TAddressType address);

        /// <summary>
        ///     Sets the address of the live device and the configured system device, if one such exists.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        /// <param name="address">The address.</param>
        /// <returns><c>true</c> if the address was set, <c>false</c> otherwise.</returns>
        protected abstract bool SetAddressForSystemDevice(ISystemDevice systemDevice, TAddressType address);

        /// <summary>
        /// Determines whether the handler should treat live devices as new devices and transfer their settings from the
        /// configured system device, or not.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <returns>
        /// <c>true</c> if the live device is to be treated as a new device that needs its configuration transferred
        /// from a matching address configured system device; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool IsEmptyOrDefault(TAddressType address);

        /// <summary>
        /// Determines whether the specific <see cref="ISystemDeviceType"/> should be managed by this
        /// <see cref="AddressBasedEndpointDeviceHandler{TAddressType}"/>.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified type is supported; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool IsSystemDeviceTypeSupported(ISystemDeviceType type);

        #endregion

        #region Constructor

        /// <summary>
        /// The parent and synchronization target are handed to every ManagedDevice this handler
        /// creates. The shared device collections are only bound later, in Setup.
        /// </summary>
        protected AddressBasedEndpointDeviceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
        {
            this._parent = parent;
            this.synchronizationTarget = synchronizationTarget;
        }

        #endregion

        #region IDeviceHandler methods

        /// <inheritdoc/>
        public void Setup(
            List<IManagedInterfaceInternal> interfaces,
            Dictionary<ILiveDevice, IManagedInterfaceInternal> interfacesAvailable,
            Dictionary<ISystemDevice, IManagedInterfaceInternal> interfacesInShow,
            List<IManagedDeviceInternal> endpointDevices,
            Dictionary<ILiveDevice, IManagedDeviceInternal> endpointDevicesAvailable,
            Dictionary<ISystemDevice, IManagedDeviceInternal> endpointDevicesInShow)
        {
            // These replace the private placeholder collections with the manager's own instances,
            // so every later add or remove is seen by the manager. Setup must run before any Add
            // or Remove call, or the changes land in collections nobody else reads.
            this.endpointDevices = endpointDevices;
            this.endpointDevicesAvailable = endpointDevicesAvailable;
            this.endpointDevicesInShow = endpointDevicesInShow;
        }

        /// <inheritdoc/>
        public bool AddSystemDevice(
            ISystemDevice systemDevice,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // A device that has no address attribute of this handler's kind belongs to another
            // handler. Returning false lets the caller offer it elsewhere.
            if (!GetAddressForSystemDevice(systemDevice, out var address))
            {
                return false;
            }

            ManagedDevice managedDevice;
            // Only non-empty addresses go into managedDevicesMap. Devices with an empty address
            // are tracked only through endpointDevicesInShow, so several of them can coexist.
            if (!IsEmptyOrDefault(address))
            {
                // The system device has an address
                if (managedDevicesMap.TryGetValue(address, out managedDevice))
                {
                    // There is a duplicate ManagedDevice in the map
                    if (managedDevice.SystemDevice == null)
                    {
                        // Assign the system device to the existing ManagedDevice
                        managedDevice.SystemDevice = systemDevice;
                        // A live device may have been found at this address before its
                        // configuration was added. In that case it is bound to the configuration
                        // here.
                        managedDevice.LiveDevice?.AssignSystemDevice(systemDevice);
                        // When the map entry already has a system device, this add is ignored. The
                        // device is still reported in the added or changed list below and true is
                        // returned, so the caller can treat it as a duplicate.
                        endpointDevicesInShow.Add(systemDevice, managedDevice);
                    }
                    else
                    {
                        // There is already a system device with the same address added to the busmanager, we can ignore this one
                    }
                }
                else
                {
                    // There is no duplicate ManagedDevice in the map
                    managedDevice = new ManagedDevice(_parent, systemDevice, synchronizationTarget);
                    // Keyed by address, so a second Add with the same address would throw. The
                    // TryGetValue above rules that out.
                    managedDevicesMap.Add(address, managedDevice);
                    endpointDevices.Add(managedDevice);
                    endpointDevicesInShow.Add(systemDevice, managedDevice);
                }
            }
            else
            {
                // The system device does not have an address
                managedDevice = FindManagedEndpointDeviceBySystemDevice(systemDevice);
                // An unaddressed device already in the show is reused rather than added twice.
                if (managedDevice == null)
                {
                    managedDevice = new ManagedDevice(_parent, systemDevice, synchronizationTarget);
                    endpointDevices.Add(managedDevice);
                    endpointDevicesInShow.Add(systemDevice, managedDevice);
                }
            }
            // A managed device with no live device counts as newly added. One that already has a
            // live device counts as changed, because it gained a configuration.
            if (managedDevice.LiveDevice == null)
            {
                addedEndpointDevices.Add(managedDevice);
            }
            else
            {
                changedEndpointDevices.Add(managedDevice);
            }
            return true;
        }

        /// <inheritdoc/>
        public bool AddLiveDevice(
            ILiveDevice liveDevice,
            ISystemDeviceType type,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices,
            out ISystemDevice systemDeviceToAssign)
        {
            // Live devices of another address type belong to other handlers.
            var endpointLiveDevice = liveDevice as LiveDevice<TAddressType>;
            systemDeviceToAssign = null;
            if (endpointLiveDevice == null)
            {
                return false;
            }

            if (!IsSystemDeviceTypeSupported(type))
            {
                return false;
            }

            // The live device's Identifier is its bus address. That is how a device found on the
            // bus is matched to a configured one.
            if (!managedDevicesMap.TryGetValue(endpointLiveDevice.Identifier, out var managedDevice))
            {
                // There is no ManagedDevice yet assigned to the bus interface
                if (type != null)
                {
                    // A null type means the device's kind is unknown. It is then not added, and
                    // false is returned.
                    managedDevice = new ManagedDevice(_parent, endpointLiveDevice, type, synchronizationTarget);
                    endpointDevices.Add(managedDevice);
                    endpointDevicesAvailable.Add(liveDevice, managedDevice);
                    managedDevicesMap.Add(endpointLiveDevice.Identifier, managedDevice);
                    addedEndpointDevices.Add(managedDevice);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // There is an existing ManagedDevice assigned to the device.
                // If the ManagedDevice does not have a SystemDevice assigned to it there may be an existing SystemDevice that we could assign to it, or the type of the new live device.
                // if the ManagedDevice has a SystemDevice we must check if it has the same type as the one that is associated with the live device.
                managedDevice.LiveDevice = endpointLiveDevice;
                // The caller gets back the configured device at this address, possibly null, so it
                // can check the type and bind it. Binding is not done here.
                systemDeviceToAssign = managedDevice.SystemDevice;
                // Dictionary.Add throws if this live device is already registered. Each live
                // device must be added only once before it is removed.
                endpointDevicesAvailable.Add(liveDevice, managedDevice);
                changedEndpointDevices.Add(managedDevice);
            }

            return true;
        }

        /// <inheritdoc/>
        public virtual bool AddVirtualLiveDevice(
            ILiveDevice liveDevice,
            ISystemDevice systemDevice,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Virtual live devices are never handled here.
            return false;
        }

        /// <inheritdoc/>
        public bool RemoveSystemDevice(
            ISystemDevice systemDevice,
            List<IManagedDeviceInternal> removedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> removedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Only devices recorded in the show are removed. An unknown device leaves all
            // collections untouched.
            ManagedDevice managedDevice = FindManagedEndpointDeviceBySystemDevice(systemDevice);
            if (managedDevice == null)
            {
                return false;
            }

            if (!GetAddressForSystemDevice(systemDevice, out var address))
            {
                return false;
            }

            // The show entry is removed first, so the scan below cannot find the device being
            // removed.
            endpointDevicesInShow.Remove(systemDevice);

            if (managedDevice.LiveDevice != null)
            {
                // Live device present, we can use the bus connection of the live device
                managedDevice.SystemDevice = null;

                bool foundNewBusConnection = false;
                // This cast assumes every live device attached here has this handler's address
                // type, which AddLiveDevice ensures.
                var liveDevice = (LiveDevice<TAddressType>)managedDevice.LiveDevice;
                liveDevice.RemoveSystemDevice();

                // Move the working bus connection to another bus connection if there is any
                foreach (var pair in endpointDevicesInShow)
                {
                    // Only offline entries, those without a live device, can take over the live
                    // device. Example: two configurations both use address A, only one owns the
                    // live device, and removing that one hands the live device to the other.
                    if (pair.Value.LiveDevice == null && GetAddressForSystemDevice(pair.Key, out var compareAddress))
                    {
                        if (object.Equals(liveDevice.Identifier, compareAddress))
                        {
                            pair.Value.LiveDevice = liveDevice;
                            liveDevice.AssignSystemDevice(pair.Key);
                            endpointDevicesAvailable[liveDevice] = pair.Value;
                            // The indexer overwrites the old map entry for this address, unlike
                            // Add, which would throw.
                            managedDevicesMap[compareAddress] = (ManagedDevice)pair.Value;
                            endpointDevices.Remove(managedDevice);
                            changedEndpointDevices.Add(pair.Value);
                            removedEndpointDevices.Add(managedDevice);
                            foundNewBusConnection = true;
                            break;
                        }
                    }
                }

                if (!foundNewBusConnection)
                {
                    // With no other configuration for this address, the managed device stays in
                    // place as a live-only device.
                    changedEndpointDevices.Add(managedDevice);
                }
            }
            else
            {
                // No live device present, we should remove this bus connection instead
                if (!IsEmptyOrDefault(address))
                {
                    // Empty addresses were never put into the map, so there is nothing to remove
                    // for them.
                    managedDevicesMap.Remove(address);
                }
                endpointDevices.Remove(managedDevice);
                removedEndpointDevices.Add(managedDevice);
            }

            return true;
        }

        /// <inheritdoc/>
        public bool RemoveLiveDevice(
            ILiveDevice liveDevice,
            List<IManagedDeviceInternal> removedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> removedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Non-matching live device types are left for other handlers.
            if (!(liveDevice is LiveDevice<TAddressType> endpointLiveDevice))
            {
                return false;
            }

            if (managedDevicesMap.TryGetValue(endpointLiveDevice.Identifier, out var managedDevice))
            {
                // The order matters: the configuration is detached from the live device before the
                // managed device drops it.
                liveDevice.RemoveSystemDevice();
                managedDevice.LiveDevice = null;
                endpointDevicesAvailable.Remove(liveDevice);

                // A managed device with neither a live device nor a configuration has nothing left
                // to represent, so it is removed.
                if (managedDevice.SystemDevice == null)
                {
                    // No configured system device is available, we should remove this bus connection
                    endpointDevices.Remove(managedDevice);
                    managedDevicesMap.Remove(endpointLiveDevice.Identifier);
                    removedEndpointDevices.Add(managedDevice);
                }
                else
                {
                    // There is a configured system device available, we can use it
                    changedEndpointDevices.Add(managedDevice);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs before an address attribute changes value. It drops the old address from the map so
        /// that HandleAddressChanged can register the new one. It returns true only when a mapping
        /// was actually removed.
        /// </summary>
        public bool HandleAddressChanging(IAttributeAccessorBase attribute)
        {
            // The owner cast assumes address attributes always belong to a BusInterface.
            return attribute is AttributeAccessor<TAddressType> addressAttribute &&
                   !IsEmptyOrDefault(addressAttribute.Value) &&
                   IsSystemDeviceTypeSupported(((BusInterface)attribute.Owner).Device.Type) &&
                   managedDevicesMap.Remove(addressAttribute.Value);
        }

        /// <inheritdoc/>
        public bool HandleAddressChanged(
            IAttributeAccessorBase attribute,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> removedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices,
            List<IManagedDeviceInternal> removedEndpointDevices)
        {
            // This runs after the value has changed, so typedAttribute.Value is the new address.
            var typedAttribute = attribute as AttributeAccessor<TAddressType>;
            var systemDevice = ((BusInterface)attribute.Owner).Device;
            if (typedAttribute == null ||
                !IsSystemDeviceTypeSupported(systemDevice.Type))
            {
                return false;
            }

            // interfaceToFix is the managed device that held this configuration under its old
            // address.
            this.endpointDevicesInShow.TryGetValue(systemDevice, out var interfaceToFix);
            ManagedDevice interfaceForNewAddress = null;

            // Empty addresses are never looked up. An empty new address therefore always takes the
            // branch where no device exists at the new address.
            if (!IsEmptyOrDefault(typedAttribute.Value))
            {
                managedDevicesMap.TryGetValue(typedAttribute.Value, out interfaceForNewAddress);
            }

            if (interfaceToFix != null)
            {
                // Means the SystemDevice was associated to a ManagedDevice
                if (interfaceForNewAddress == null)
                {
                    // No ManagedDevice is assigned to the new bus connection address yet, we should add a new managed bus connection

                    var liveDevice = interfaceToFix.LiveDevice as LiveDevice<TAddressType>;

                    // Remove bus connection from existing ManagedDevice, if there was any
                    interfaceToFix.LiveDevice = null;
                    // The configuration keeps its managed device but loses the live device. That
                    // live device was found at the old address, which no longer matches the new
                    // one.
                    changedEndpointDevices.Add(interfaceToFix);

                    // Map the ManagedDevice to its new address
                    if (!IsEmptyOrDefault(typedAttribute.Value))
                    {
                        // This Add relies on HandleAddressChanging having removed the old address,
                        // and on the new address being absent, which the lookup above showed.
                        managedDevicesMap.Add(typedAttribute.Value, (ManagedDevice)interfaceToFix);
                    }

                    // Check if there was a live device attached to the ManagedDevice
                    if (liveDevice != null)
                    {
                        // The live device still has the configuration under its old address, so it
                        // is detached before it becomes a live-only device.
                        liveDevice.RemoveSystemDevice();

                        // Associate a new managed bus connection with the LiveDevice
                        var foundInterface = new ManagedDevice(_parent, liveDevice, interfaceToFix.DeviceType, synchronizationTarget);
                        endpointDevices.Add(foundInterface);
                        endpointDevicesAvailable[liveDevice] = foundInterface;
                        // The live device's Identifier is the old address, which
                        // HandleAddressChanging removed from the map. The Add works only if
                        // HandleAddressChanging ran first.
                        managedDevicesMap.Add(liveDevice.Identifier, foundInterface);
                        liveDevice.RemoveSystemDevice();
                        addedEndpointDevices.Add(foundInterface);
                    }
                }
                else
                {
                    // ManagedDevice is assigned to the new bus connection address, we must switch the associated SystemDevice
                    interfaceToFix.SystemDevice = null;
                    // The configuration moves to the managed device already at the new address.
                    // What is left of the old one is removed if it has nothing live, or kept as
                    // live-only otherwise.
                    if (interfaceToFix.LiveDevice == null)
                    {
                        // No live device is present, we can remove the device
                        endpointDevices.Remove(interfaceToFix);
                        removedEndpointDevices.Add(interfaceToFix);
                    }
                    else
                    {
                        // Use the bus connection of the live device
                        interfaceToFix.LiveDevice.RemoveSystemDevice();
                        changedEndpointDevices.Add(interfaceToFix);

                        // Map the device to the address of its live device
                        var liveDevice = interfaceToFix.LiveDevice as LiveDevice<TAddressType>;
                        if (liveDevice != null)
                        {
                            // This re-registers the old address that HandleAddressChanging
                            // removed, now for the live-only device that stays there.
                            managedDevicesMap.Add(liveDevice.Identifier, (ManagedDevice)interfaceToFix);
                        }
                    }

                    // Remove the old bus connection association
                    endpointDevicesInShow.Remove(systemDevice);

                    // Associate the new bus connection association with the found interface
                    if (interfaceForNewAddress.SystemDevice == null)
                    {
                        // The found interface has no bus connection associated, we can store there
                        interfaceForNewAddress.SystemDevice = systemDevice;
                        // This branch dereferences LiveDevice without a null check.
                        endpointDevicesInShow.Add(systemDevice, interfaceForNewAddress);
                        interfaceForNewAddress.LiveDevice.AssignSystemDevice(systemDevice);
                        changedEndpointDevices.Add(interfaceForNewAddress);
                    }
                    else
                    {
                        // A bus connection is already assigned with the interface, we should add a new interface for this
                        var newInterface = new ManagedDevice(_parent, systemDevice, synchronizationTarget);
                        endpointDevices.Add(newInterface);
                        endpointDevicesInShow.Add(systemDevice, newInterface);
                        addedEndpointDevices.Add(newInterface);
                    }
                }

                // Returns true whenever the configuration was already tracked, whichever branch
                // ran. A configuration not in the show is not handled and returns false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the live device's bus address onto an offline configuration so that the two match
        /// by address.
        /// </summary>
        public bool MatchLiveDeviceToOfflineDevice(IManagedDeviceInternal managedLiveDevice, ISystemDevice systemDevice)
        {
            if (!IsSystemDeviceTypeSupported(managedLiveDevice.DeviceType))
            {
                return false;
            }

            if (managedLiveDevice.LiveDevice is LiveDevice<TAddressType> liveDevice)
            {
                return SetAddressForSystemDevice(systemDevice, liveDevice.Identifier);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the device type is not this handler's, so "not mine" can be told apart
        /// from "mine but unaddressed".
        /// </summary>
        public bool? IsAddressUnset(ISystemDevice systemDevice)
        {
            if (!IsSystemDeviceTypeSupported(systemDevice.Type))
            {
                return null;
            }
            else
            {
                // The return value is ignored. When no address exists, the address left by the
                // override is tested.
                GetAddressForSystemDevice(systemDevice, out var address);
                return IsEmptyOrDefault(address);
            }
        }

        #endregion

        #region Known-state administration

        /// <summary>
        /// Looks up by system device, using the comparer supplied with the show dictionary. Returns
        /// null when the device is not in the show.
        /// </summary>
        private ManagedDevice FindManagedEndpointDeviceBySystemDevice(ISystemDevice systemDevice)
        {
            this.endpointDevicesInShow.TryGetValue(systemDevice, out var managedDevice);
            return (ManagedDevice)managedDevice;
        }

        #endregion
    }
}
