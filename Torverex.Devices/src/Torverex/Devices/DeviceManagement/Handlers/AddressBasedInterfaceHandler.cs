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
    /// This is an abstract class that implements the <see cref="IDeviceHandler"/> interface to manage bus interfaces.
    /// The bus interfaces we handle are addressed, which means there is a <typeparamref name="TAddressType"/> type
    /// address object that uniquely identifies the bus interface compared to other ones on the specific bus.
    /// </para>
    /// <para>
    /// An address interface can be a bus master interface, or a bus slave interface. This means if there are more
    /// interfaces on the same bus with the same address, then there is at most one interface that is the bus master,
    /// the rest would be bus slaves. As the master is unique and slaves are not used to acquire managed devices, there
    /// is at most one interface configured that can be used to manage hardware devices on the bus. The other system
    /// devices (if any) would be removed from the show just after adding it, because they would be detected as
    /// duplicate devices.
    /// </para>
    /// <para>
    /// The address of a bus interface should be unique among all the bus connections on the same bus.
    /// </para>
    /// </summary>
    /// <typeparam name="TAddressType">
    /// The type of the addresses of the handled interfaces.
    /// </typeparam>
    internal abstract class AddressBasedInterfaceHandler<TAddressType> : IDeviceHandler
    {
        #region Private fields

        /// <summary>
        /// The <see cref="DevicesManager"/> object that is added this handler. All the managed devices are managed by
        /// this instance.
        /// </summary>
        private readonly IDevicesManagerInternal parent;

        /// <summary>
        /// The synchronization target that is used to protect any modification to the device management objects.
        /// </summary>
        private readonly ISynchronizationTarget synchronizationTarget;

        /// <summary>
        /// Contains the <see cref="ManagedInterface"/> objects corresponding to the handled bus interfaces that have
        /// allocated addresses organized in a way that they can be found using the address of the corresponding bus
        /// interface.
        /// </summary>
        private readonly Dictionary<TAddressType, ManagedInterface> managedInterfacesMap = new Dictionary<TAddressType, ManagedInterface>();

        /// <summary>
        /// A reference to the list of all the interfaces in the <see cref="DevicesManager"/> that was added this
        /// handler.
        /// </summary>
        private List<IManagedInterfaceInternal> interfaces = new List<IManagedInterfaceInternal>();

        /// <summary>
        /// A reference to the dictionary of all the available live interfaces in the <see cref="DevicesManager"/> that
        /// was added this handler.
        /// </summary>
        private Dictionary<ILiveDevice, IManagedInterfaceInternal> interfacesAvailable = new Dictionary<ILiveDevice, IManagedInterfaceInternal>();

        /// <summary>
        /// A reference to the dictionary of all the registered interfaces in the <see cref="DevicesManager"/> that was
        /// added this handler.
        /// </summary>
        private Dictionary<ISystemDevice, IManagedInterfaceInternal> interfacesInShow = new Dictionary<ISystemDevice, IManagedInterfaceInternal>(new SystemDeviceEqualityComparer());

        #endregion

        #region Protected methods

        /// <summary>
        /// Reports the address value that counts as unset for this handler's interfaces, boxed as
        /// an object. Returns false when the device has no address of this handler's kind.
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
        /// <param name="systemDevice">The configured system device.</param>
        /// <param name="address">If found the address of the system device.</param>
        /// <returns><c>true</c> of the system device had an address, <c>false</c> otherwise.</returns>
        protected abstract bool GetAddressForSystemDevice(ISystemDevice systemDevice, out TAddressType address);

        /// <summary>
        ///     Sets the address of the <b>configured</b> system device.
        /// </summary>
        /// <param name="systemDevice">The configured system device.</param>
        /// <param name="address">The address to set.</param>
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
        /// <see cref="AddressBasedInterfaceHandler{TAddressType}"/>.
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
        /// The parent and synchronization target are passed to every ManagedInterface created here.
        /// The shared collections are bound later, in Setup.
        /// </summary>
        protected AddressBasedInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
        {
            this.parent = parent;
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
            // These are the manager's own collections, so every change made here is seen by it.
            // Setup must precede any Add or Remove call.
            this.interfaces = interfaces;
            this.interfacesAvailable = interfacesAvailable;
            this.interfacesInShow = interfacesInShow;
        }

        /// <inheritdoc/>
        public bool AddSystemDevice(
            ISystemDevice systemDevice,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Devices without an address of this handler's kind are left to other handlers, which
            // is what the false return signals.
            if (!GetAddressForSystemDevice(systemDevice, out var address))
            {
                return false;
            }

            ManagedInterface managedInterface;
            // Only non-empty addresses are mapped. Unaddressed interfaces are tracked only through
            // interfacesInShow.
            if (!IsEmptyOrDefault(address))
            {
                // The system device has an address
                if (managedInterfacesMap.TryGetValue(address, out managedInterface))
                {
                    // There is a duplicate ManagedInterface in the map
                    if (managedInterface.SystemDevice == null)
                    {
                        // Assign the system device to the existing ManagedInterface
                        managedInterface.SystemDevice = systemDevice;
                        // A live interface found earlier at this address is bound to the
                        // configuration that has just arrived.
                        managedInterface.LiveDevice?.AssignSystemDevice(systemDevice);
                        // When a configuration already exists for this address, the new one is
                        // ignored here but still reported below, and true is returned.
                        interfacesInShow.Add(systemDevice, managedInterface);
                    }
                    else
                    {
                        // There is already a system device with the same address added to the busmanager, we can ignore this one
                    }
                }
                else
                {
                    // There is no duplicate ManagedInterface in the map
                    managedInterface = new ManagedInterface(parent, systemDevice, synchronizationTarget);
                    managedInterfacesMap.Add(address, managedInterface);
                    interfaces.Add(managedInterface);
                    // The interface list is re-sorted after every insertion to keep its ordering.
                    // The order comes from ManagedInterface's comparison.
                    interfaces.Sort();
                    interfacesInShow.Add(systemDevice, managedInterface);
                }
            }
            else
            {
                // The system device does not have an address
                managedInterface = FindManagedInterfaceBySystemDevice(systemDevice);
                // An unaddressed configuration already in the show is not added a second time.
                if (managedInterface == null)
                {
                    managedInterface = new ManagedInterface(parent, systemDevice, synchronizationTarget);
                    interfaces.Add(managedInterface);
                    interfaces.Sort();
                    interfacesInShow.Add(systemDevice, managedInterface);
                }
            }
            // An interface without a live device counts as added. One with a live device counts as
            // changed, because its configuration was attached.
            if (managedInterface.LiveDevice == null)
            {
                addedInterfaces.Add(managedInterface);
            }
            else
            {
                changedInterfaces.Add(managedInterface);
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
            // Live devices of another address type are left for other handlers.
            var interfaceLiveDevice = liveDevice as LiveDevice<TAddressType>;
            systemDeviceToAssign = null;

            if (interfaceLiveDevice == null)
            {
                return false;
            }

            if (!IsSystemDeviceTypeSupported(type))
            {
                return false;
            }

            // The live interface's Identifier is its bus address, which is the key used to match
            // it to a configuration.
            if (!managedInterfacesMap.TryGetValue(interfaceLiveDevice.Identifier, out var managedInterface))
            {
                // There is no ManagedInterface yet assigned to the bus interface
                if (type != null)
                {
                    // A null type means the interface's kind is unknown. It is then not added, and
                    // false is returned.
                    managedInterface = new ManagedInterface(parent, interfaceLiveDevice, type, synchronizationTarget);
                    interfaces.Add(managedInterface);
                    interfaces.Sort();
                    interfacesAvailable.Add(liveDevice, managedInterface);
                    managedInterfacesMap.Add(interfaceLiveDevice.Identifier, managedInterface);
                    addedInterfaces.Add(managedInterface);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // There is an existing ManagedInterface assigned to the device.
                // If the ManagedInterface does not have a SystemDevice assigned to it there may be an existing SystemDevice that we could assign to it, or the type of the new live device.
                // if the ManagedInterface has a SystemDevice we must check if it has the same type as the one that is associated with the live device.
                managedInterface.LiveDevice = interfaceLiveDevice;
                // The configuration at this address, possibly null, is passed back so the caller
                // can check and bind it.
                systemDeviceToAssign = managedInterface.SystemDevice;
                // Dictionary.Add throws if the live device is already registered.
                interfacesAvailable.Add(liveDevice, managedInterface);
                changedInterfaces.Add(managedInterface);
            }

            return true;
        }

        /// <inheritdoc/>
        public bool AddVirtualLiveDevice(
            ILiveDevice liveDevice,
            ISystemDevice systemDevice,
            List<IManagedDeviceInternal> addedInterfaces,
            List<IManagedDeviceInternal> changedInterfaces,
            List<IManagedDeviceInternal> addedEndpointDevices,
            List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Virtual live devices are never handled by this handler.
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
            // Unknown configurations are rejected without changing anything.
            ManagedInterface managedInterface = FindManagedInterfaceBySystemDevice(systemDevice);
            if (managedInterface == null)
            {
                return false;
            }

            if (!GetAddressForSystemDevice(systemDevice, out var address))
            {
                return false;
            }

            // The show entry is removed before the scan, so the device being removed is not
            // matched against itself.
            interfacesInShow.Remove(systemDevice);

            if (managedInterface.LiveDevice != null)
            {
                // Live device present, we can use the bus connection of the live device
                managedInterface.SystemDevice = null;

                bool foundNewBusConnection = false;
                // The cast relies on AddLiveDevice admitting only live devices of this address
                // type.
                var liveDevice = (LiveDevice<TAddressType>)managedInterface.LiveDevice;
                liveDevice.RemoveSystemDevice();

                // Move the working bus connection to another bus connection if there is any
                foreach (var pair in interfacesInShow)
                {
                    // Only offline configurations can take over the live interface. Example: two
                    // configurations at address A, where removing the one that is online moves the
                    // live interface to the other.
                    if (pair.Value.LiveDevice == null && this.GetAddressForSystemDevice(pair.Key, out var compareAddress))
                    {
                        if (object.Equals(liveDevice.Identifier, compareAddress))
                        {
                            pair.Value.LiveDevice = liveDevice;
                            liveDevice.AssignSystemDevice(pair.Key);
                            interfacesAvailable[liveDevice] = pair.Value;
                            // The indexer replaces the existing map entry for this address,
                            // whereas Add would throw.
                            managedInterfacesMap[compareAddress] = (ManagedInterface)pair.Value;
                            interfaces.Remove(managedInterface);
                            changedInterfaces.Add(pair.Value);
                            removedInterfaces.Add(managedInterface);
                            foundNewBusConnection = true;
                            break;
                        }
                    }
                }

                if (!foundNewBusConnection)
                {
                    // No other configuration shares the address, so the interface stays as a
                    // live-only entry.
                    changedInterfaces.Add(managedInterface);
                }
            }
            else
            {
                // No live device present, we should remove this bus connection instead
                if (!IsEmptyOrDefault(address))
                {
                    // Empty addresses were never mapped, so nothing is removed for them.
                    managedInterfacesMap.Remove(address);
                }
                interfaces.Remove(managedInterface);
                removedInterfaces.Add(managedInterface);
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
            // Live devices of another type are left for other handlers.
            if (!(liveDevice is LiveDevice<TAddressType> interfaceLiveDevice))
            {
                return false;
            }

            if (managedInterfacesMap.TryGetValue(interfaceLiveDevice.Identifier, out var managedInterface))
            {
                // The configuration is detached from the live device before the interface drops
                // the reference.
                liveDevice.RemoveSystemDevice();
                managedInterface.LiveDevice = null;
                interfacesAvailable.Remove(liveDevice);

                // An interface left with neither live device nor configuration is removed
                // entirely.
                if (managedInterface.SystemDevice == null)
                {
                    // No configured bus connection is available, we should remove this bus connection
                    interfaces.Remove(managedInterface);
                    managedInterfacesMap.Remove(interfaceLiveDevice.Identifier);
                    removedInterfaces.Add(managedInterface);
                }
                else
                {
                    // There is a configured bus connection available, we can use it
                    changedInterfaces.Add(managedInterface);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs before the address changes and removes the old address from the map. True means a
        /// mapping was removed.
        /// </summary>
        public bool HandleAddressChanging(IAttributeAccessorBase attribute)
        {
            // The owner cast assumes address attributes belong to a BusInterface.
            return attribute is AttributeAccessor<TAddressType> addressAttribute &&
                   !IsEmptyOrDefault(addressAttribute.Value) &&
                   IsSystemDeviceTypeSupported(((BusInterface)attribute.Owner).Device.Type) &&
                   managedInterfacesMap.Remove(addressAttribute.Value);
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
            // This runs after the change, so typedAttribute.Value holds the new address.
            var typedAttribute = attribute as AttributeAccessor<TAddressType>;
            var systemDevice = ((BusInterface)attribute.Owner).Device;
            if (typedAttribute == null ||
                !IsSystemDeviceTypeSupported(systemDevice.Type))
            {
                return false;
            }

            // interfaceToFix held this configuration under its old address.
            this.interfacesInShow.TryGetValue(systemDevice, out var interfaceToFix);
            ManagedInterface interfaceForNewAddress = null;

            // An empty new address is never looked up, so it always takes the branch where no
            // interface exists at the new address.
            if (!IsEmptyOrDefault(typedAttribute.Value))
            {
                managedInterfacesMap.TryGetValue(typedAttribute.Value, out interfaceForNewAddress);
            }

            if (interfaceToFix != null)
            {
                // Means the SystemDevice was associated to a ManagedInterface
                if (interfaceForNewAddress == null)
                {
                    // No ManagedInterface is assigned to the new bus connection address yet, we should add a new managed bus connection

                    var liveDevice = interfaceToFix.LiveDevice as LiveDevice<TAddressType>;

                    // Remove bus connection from existing ManagedInterface, if there was any
                    interfaceToFix.LiveDevice = null;
                    // The live interface found at the old address no longer matches the
                    // configuration's new address, so it is split off.
                    changedInterfaces.Add(interfaceToFix);

                    // Map the ManagedInterface to its new address
                    if (!IsEmptyOrDefault(typedAttribute.Value))
                    {
                        // This works only because HandleAddressChanging removed the old key and
                        // the new address was absent.
                        managedInterfacesMap.Add(typedAttribute.Value, (ManagedInterface)interfaceToFix);
                    }

                    // Check if there was a live device attached to the ManagedInterface
                    if (liveDevice != null)
                    {
                        // The bus interfaces of the live device are reset before
                        // it is wrapped as a fresh live-only interface.
                        liveDevice.ResetBusInterfaces();

                        // Associate a new managed bus connection with the LiveDevice
                        var foundInterface = new ManagedInterface(parent, liveDevice, interfaceToFix.DeviceType, synchronizationTarget);
                        interfaces.Add(foundInterface);
                        interfaces.Sort();
                        interfacesAvailable[liveDevice] = foundInterface;
                        // Adds the old address back to the map, now for the live-only interface.
                        // It requires HandleAddressChanging to have removed that key earlier.
                        managedInterfacesMap.Add(liveDevice.Identifier, foundInterface);
                        liveDevice.RemoveSystemDevice();
                        addedInterfaces.Add(foundInterface);
                    }
                }
                else
                {
                    // ManagedInterface is assigned to the new bus connection address, we must switch the associated SystemDevice
                    interfaceToFix.SystemDevice = null;
                    // The configuration moves to the interface already at the new address. The old
                    // interface is removed, or kept as live-only when a live device is still
                    // attached.
                    if (interfaceToFix.LiveDevice == null)
                    {
                        // No live device is present, we can remove the interface
                        interfaces.Remove(interfaceToFix);
                        removedInterfaces.Add(interfaceToFix);
                    }
                    else
                    {
                        // Use the bus connection of the live device
                        interfaceToFix.LiveDevice.RemoveSystemDevice();
                        changedInterfaces.Add(interfaceToFix);

                        // Map the interface to the address of its live device
                        var liveDevice = interfaceToFix.LiveDevice as LiveDevice<TAddressType>;
                        if (liveDevice != null)
                        {
                            // Adds the old address back to the map for the live-only interface
                            // that stays there.
                            managedInterfacesMap.Add(liveDevice.Identifier, (ManagedInterface)interfaceToFix);
                        }
                    }

                    // Remove the old bus connection association
                    interfacesInShow.Remove(systemDevice);

                    // Associate the new bus connection association with the found interface
                    if (interfaceForNewAddress.SystemDevice == null)
                    {
                        // The found interface has no bus connection associated, we can store there
                        interfaceForNewAddress.SystemDevice = systemDevice;
                        // LiveDevice is dereferenced without a null check on this path.
                        interfacesInShow.Add(systemDevice, interfaceForNewAddress);
                        interfaceForNewAddress.LiveDevice.AssignSystemDevice(systemDevice);
                        changedInterfaces.Add(interfaceForNewAddress);
                    }
                    else
                    {
                        // A bus connection is already assigned with the interface, we should add a new interface for this
                        var newInterface = new ManagedInterface(parent, systemDevice, synchronizationTarget);
                        interfaces.Add(newInterface);
                        interfaces.Sort();
                        interfacesInShow.Add(systemDevice, newInterface);
                        addedInterfaces.Add(newInterface);
                    }
                }

                // Returns true whenever the configuration was already in the show, whichever
                // branch ran.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the live interface's bus address into an offline configuration so that the two
        /// match.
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
        /// Returns null for types this handler does not support, and otherwise reports whether the
        /// address is unset.
        /// </summary>
        public bool? IsAddressUnset(ISystemDevice systemDevice)
        {
            if (!IsSystemDeviceTypeSupported(systemDevice.Type))
            {
                return null;
            }
            else
            {
                // The result is ignored. When no address exists, the value left by the override is
                // tested.
                this.GetAddressForSystemDevice(systemDevice, out var address);
                return IsEmptyOrDefault(address);
            }
        }

        #endregion

        #region Known-state administration

        /// <summary>
        /// Looks up through the show dictionary and its comparer. Returns null when the device is
        /// not in the show.
        /// </summary>
        private ManagedInterface FindManagedInterfaceBySystemDevice(ISystemDevice systemDevice)
        {
            this.interfacesInShow.TryGetValue(systemDevice, out var managedInterface);
            return (ManagedInterface)managedInterface;
        }

        #endregion
    }
}
