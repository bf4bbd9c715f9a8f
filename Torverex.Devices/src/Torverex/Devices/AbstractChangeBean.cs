using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using A;

namespace Torverex.Devices
{
    /// <summary>
    /// Provides abstract implementation for change beans. Change beans are actual instances of
    /// <see cref="IAbstractChangeBean"/>.
    /// </summary>
    /// <typeparam name="IdentifierT"> Type used to identify individual devices. If this is a value type a nullable type is recommended.</typeparam>
    internal abstract class AbstractChangeBean<IdentifierT> : IAbstractChangeBean
    {
        // We need the device manager to resolve types we do not yet know.
        protected readonly IDevicesManager DevicesManager;

        // Synchronizes events.
        private readonly ISynchronizationTarget m_EventSynchronizationTarget;

        // Maps IdentifierT keys to devices.
        private readonly Dictionary<IdentifierT, IInternalManagedDevice> m_DevicesById;

        // Stores the managed devices, identifiable or not.
        private List<IInternalManagedDevice> m_UnidentifiableDevices;

        // Dictionary to locate a desired device by associated live device.
        private Dictionary<ILiveDevice, IInternalManagedDevice> m_DevicesByLiveDevice;

        // Dictionary to locate a desired device by associated system device.
        private Dictionary<ISystemDevice, IInternalManagedDevice> m_DevicesBySystemDevice;

        #region construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devicesManager"> Reference to the devices manager that the bean is associated with.</param>
        /// <param name="synchronizationTarget"> Target to use for event synchronization.</param>
        protected AbstractChangeBean(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
        {
            // Every map starts empty. A device reaches m_DevicesById only when its identifier is
            // not unidentifiable, so the list can hold devices that no identifier map knows.
            m_DevicesById = new Dictionary<IdentifierT, IInternalManagedDevice>();
            m_UnidentifiableDevices = new List<IInternalManagedDevice>();
            m_DevicesByLiveDevice = new Dictionary<ILiveDevice, IInternalManagedDevice>();
            // System devices are looked up through SystemDeviceReferenceComparer rather than the
            // default equality of ISystemDevice, so every Add, Remove and TryGetValue on this map
            // follows that comparer.
            m_DevicesBySystemDevice = new Dictionary<ISystemDevice, IInternalManagedDevice>(new SystemDeviceReferenceComparer());

            DevicesManager = devicesManager;
            m_EventSynchronizationTarget = synchronizationTarget;
        }

        #endregion

        /// <summary>
        /// Overrides the current change bean. Change beans are not supposed to change.
        /// This method is currently not required and may be optimized out in the future.
        /// </summary>
        /// <param name="managedDevices"> Managed devices to copy from.</param>
        /// <param name="liveDevices"> Maps live devices to manged devices.</param>
        /// <param name="systemDevices"> Maps system devices to managed devices.</param>
        /// <param name="unsuitableDevices"> Data structure to copy to the new change bean.</param>
        /// <param name="unidentifiableDevices"> Data structure to copy to the new change bean.</param>
        /// <param name="unattachableDevices"> Data structure to copy to the new change bean.</param>
        public void Override(List<INormalizedManagedDevice> managedDevices, 
                             Dictionary<ILiveDevice, INormalizedManagedDevice> liveDevices, 
                             Dictionary<ISystemDevice, INormalizedManagedDevice> systemDevices,
                             List<IInternalManagedDevice> unsuitableDevices, 
                             Dictionary<ILiveDevice, IInternalManagedDevice> unidentifiableDevices,
                             Dictionary<ISystemDevice, IInternalManagedDevice> unattachableDevices)
        {
            m_UnidentifiableDevices = unsuitableDevices;
            m_DevicesByLiveDevice = unidentifiableDevices;
            m_DevicesBySystemDevice = unattachableDevices;
        }

        /// <summary>
        /// Adds a system device.
        /// </summary>
        /// <param name="systemDevice"> System device to add.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="disappearedDevices"> Unused here.</param>
        /// <param name="appearedDevices"> Receives devices without a live device.</param>
        /// <param name="updatedDevices"> Receives devices with a live device.</param>
        public bool AddSystemDevice(ISystemDevice systemDevice, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> appearedDevices, List<IInternalManagedDevice> updatedDevices)
        {
            // A system device whose identifier cannot be read is not handled by this bean. The
            // false result lets the caller offer it to another bean.
            if (!ReadSystemDevice(systemDevice, out IdentifierT identifier))
            {
                return false;
            }

            IInternalManagedDevice device;

            // An unidentifiable address cannot be matched against hardware, so such a device is
            // tracked only by its system device and never enters m_DevicesById.
            if (IsUnidentifiableDevice(identifier))
            {
                // Reuse the existing entry so that adding the same unidentifiable system device
                // twice does not create a second managed device.
                device = LocateDeviceBySystemDevice(systemDevice);

                // Our unsuitable list does only contain unused references to the required device here.
                if (device == null)
                {
                    device = new ManagedDevice((IInternalDevicesManager)DevicesManager, systemDevice, m_EventSynchronizationTarget);

                    m_UnidentifiableDevices.Add(device);

                    m_DevicesBySystemDevice.Add(systemDevice, device);
                }
            }
            else
            {
                // A known identifier means a live device or an earlier system device already
                // claimed this address. The existing managed device is reused instead of creating
                // a duplicate.
                if (m_DevicesById.TryGetValue(identifier, out device))
                {
                    // If a unidentifiable device with a live device was already used here, and the
                    // claimed system device is actually the same as the locked system device, then
                    // this is a disconnect and connect event with same identity. We are then trying
                    // to reconnect the live device.
                    if (device.SystemDevice == null)
                    {
                        // Only an entry that has lost its system device is rebound. If the entry
                        // still holds one, the new system device is reported but is not added to
                        // the system device map.
                        device.SystemDevice = systemDevice;
                        device.LiveDevice?.AssignSystemDevice(systemDevice);
                        m_DevicesBySystemDevice.Add(systemDevice, device);
                    }
                }
                else
                {
                    // A new identifier gets a device in all three structures at once. A later
                    // RemoveSystemDevice expects to find it in each of them.
                    device = new ManagedDevice((IInternalDevicesManager)DevicesManager, systemDevice, m_EventSynchronizationTarget);
                    m_DevicesById.Add(identifier, device);
                    m_UnidentifiableDevices.Add(device);
                    m_DevicesBySystemDevice.Add(systemDevice, device);
                }
            }
            
            // The output lists tell the caller what happened. No live device yet means the device
            // newly appeared. An existing live device means a known device changed.
            if (device.LiveDevice == null)
            {
                appearedDevices.Add(device);
            }
            else
            {
                updatedDevices.Add(device);
            }

            return true;
        }

        /// <summary>
        /// Adds a live device.
        /// </summary>
        /// <param name="liveDevice"> Live device to add.</param>
        /// <param name="deviceType"> Device type of the live device.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="disappearedDevices"> Unused here.</param>
        /// <param name="appearedDevices"> Receives newly created devices.</param>
        /// <param name="updatedDevices"> Receives known devices that got the live device.</param>
        /// <param name="systemDevice"> Returns the related system device if found.</param>
        public bool AddLiveDevice(ILiveDevice liveDevice, 
                                  ISystemDeviceType deviceType,
                                  List<IInternalManagedDevice> devices, 
                                  List<IInternalManagedDevice> disappearedDevices, 
                                  List<IInternalManagedDevice> appearedDevices, 
                                  List<IInternalManagedDevice> updatedDevices,
                                  out ISystemDevice systemDevice)
        {
            // Live devices that do not expose an identifier of this bean's type belong to another
            // bean. Returning false lets the caller try elsewhere.
            ILiveInterface<IdentifierT> linterface = liveDevice as ILiveInterface<IdentifierT>;

            systemDevice = null;

            if (linterface == null)
            {
                return false;
            }

            // The suitability check runs before the lookup, so an unsuitable type never touches
            // the maps.
            if (!IsSuitableSystemDevice(deviceType))
            {
                return false;
            }

            // An identifier already in the map means a system device is waiting for this hardware.
            // The live device is attached to that entry instead of creating a new one.
            if (!m_DevicesById.TryGetValue(linterface.Identifier, out IInternalManagedDevice device))
            {
                // Without a device type no managed device can be built, so unknown hardware with a
                // null type is rejected rather than stored half-formed.
                if (deviceType != null)
                {
                    device = new ManagedDevice((IInternalDevicesManager)DevicesManager, (ILiveDevice)linterface, deviceType, m_EventSynchronizationTarget);

                    m_UnidentifiableDevices.Add(device);
                    m_DevicesByLiveDevice.Add(liveDevice, device);
                    m_DevicesById.Add(linterface.Identifier, device);

                    appearedDevices.Add(device);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The caller receives the waiting system device through the out parameter, or null
                // if the entry has none.
                device.LiveDevice = linterface;

                systemDevice = device.SystemDevice;

                // Dictionary.Add throws ArgumentException if this live device is already mapped,
                // so each live device may be added only once.
                m_DevicesByLiveDevice.Add(liveDevice, device);

                updatedDevices.Add(device);
            }

            return true;
        }

        /// <summary>
        /// Assigns a live device to a system device. Not supported by this change bean.
        /// </summary>
        /// <param name="liveDevice"> Live device to assign.</param>
        /// <param name="systemDevice"> System device to assign to.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="disappearedDevices"> Unused here.</param>
        /// <param name="appearedDevices"> Unused here.</param>
        /// <param name="updatedDevices"> Unused here.</param>
        public bool AssignLiveDevice(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> appearedDevices, List<IInternalManagedDevice> updatedDevices)
        {
            // This bean pairs devices only through identifiers, so manual assignment is always
            // refused.
            return false;
        }

        /// <summary>
        /// Removes the system device.
        /// </summary>
        /// <param name="systemDevice"> System device to remove.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="appearedDevices"> Unused here.</param>
        /// <param name="disappearedDevices"> Receives devices that were removed.</param>
        /// <param name="updatedDevices"> Receives devices that were updated.</param>
        public bool RemoveSystemDevice(ISystemDevice systemDevice, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> appearedDevices, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> updatedDevices)
        {
            // Only system devices that this bean created or rebound are handled. Others return
            // false before any state changes.
            IInternalManagedDevice device = LocateDeviceBySystemDevice(systemDevice);

            if (device == null)
            {
                return false;
            }

            // The identifier is read before anything is removed, so a failed read leaves all maps
            // untouched.
            if (!ReadSystemDevice(systemDevice, out IdentifierT identifier))
            {
                return false;
            }

            // The system device is removed first, so the search below cannot match the device that
            // is being detached.
            m_DevicesBySystemDevice.Remove(systemDevice);

            // A device that still has hardware stays known through its live device. Only the
            // configuration link is dropped.
            if (device.LiveDevice != null)
            {
                device.SystemDevice = null;

                bool reassigned = false;

                // The cast assumes that every stored live device implements ILiveInterface of this
                // identifier type. AddLiveDevice only stores such devices.
                ILiveInterface<IdentifierT> liveDevice = (ILiveInterface<IdentifierT>)device.LiveDevice;
                liveDevice.RemoveSystemDevice();

                // Look for another system device that waits for this live device.
                foreach (KeyValuePair<ISystemDevice, IInternalManagedDevice> pair in m_DevicesBySystemDevice)
                {
                    // object.Equals tolerates null identifiers on either side. Only entries
                    // without a live device qualify, so hardware that is already paired is never
                    // taken over.
                    if (pair.Value.LiveDevice == null && ReadSystemDevice(pair.Key, out IdentifierT otherIdentifier) && object.Equals(liveDevice.Identifier, otherIdentifier))
                    {
                        device.LiveDevice = null;
                        pair.Value.LiveDevice = liveDevice;
                        pair.Value.LiveDevice.AssignSystemDevice(pair.Key);
                        m_DevicesByLiveDevice[(ILiveDevice)liveDevice] = pair.Value;
                        // The indexer overwrites the identifier's previous owner. The live device
                        // then moves to the waiting system device, and the old entry is reported
                        // as disappeared.
                        m_DevicesById[otherIdentifier] = pair.Value;
                        m_UnidentifiableDevices.Remove(device);

                        updatedDevices.Add(pair.Value);
                        disappearedDevices.Add(device);

                        reassigned = true;
                        break;
                    }
                }

                // No waiting system device was found, so the device remains as hardware only and
                // is reported as updated.
                if (!reassigned)
                {
                    updatedDevices.Add(device);
                }
            }
            else
            {
                // Unidentifiable devices never entered m_DevicesById, so there is nothing to
                // remove for them.
                if (!IsUnidentifiableDevice(identifier))
                {
                    m_DevicesById.Remove(identifier);
                }

                // With neither a live device nor a system device left, the entry is dropped from
                // all structures.
                m_UnidentifiableDevices.Remove(device);

                disappearedDevices.Add(device);
            }

            return true;
        }

        /// <summary>
        /// Removes the live device.
        /// </summary>
        /// <param name="liveDevice"> Live device to remove.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="appearedDevices"> Unused here.</param>
        /// <param name="disappearedDevices"> Receives devices that were removed.</param>
        /// <param name="updatedDevices"> Receives devices that were updated.</param>
        public bool RemoveLiveDevice(ILiveDevice liveDevice, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> appearedDevices, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> updatedDevices)
        {
            // Live devices of another identifier type are ignored and reported with false.
            if (!(liveDevice is ILiveInterface<IdentifierT> linterface))
            {
                return false;
            }

            // Here merely live devices are handled. We need to know if the device has shutdown or is
            // merely malfunctioned. We can't do anything about it. So for now, we're searching within
            // our identifiable list of devices to remove, and we wouldn't delete it, otherwise.
            if (m_DevicesById.TryGetValue(linterface.Identifier, out IInternalManagedDevice device))
            {
                // The live device's system device link is cleared before the managed device
                // forgets the live device, so neither side keeps pointing at the other.
                liveDevice.RemoveSystemDevice();

                device.LiveDevice = null;

                m_DevicesByLiveDevice.Remove(liveDevice);

                // The entry is kept while configuration still references it. It disappears only
                // when no system device is left either.
                if (device.SystemDevice == null)
                {
                    m_UnidentifiableDevices.Remove(device);
                    m_DevicesById.Remove(linterface.Identifier);
                    disappearedDevices.Add(device);
                }
                else
                {
                    updatedDevices.Add(device);
                }

                return true;
            }

            // A live device whose identifier is unknown here changes nothing.
            return false;
        }

        /// <summary>
        /// Touches an attribute of the given accessor assuming that the accessor references a change in the bus address.
        /// </summary>
        /// <param name="accessor"> Accessor that references an attribute of a system devices bus role connection.</param>
        public bool TouchIdentifier(IAttributeAccessorBase accessor)
        {
            // Only suitable devices with an identifiable address free their map slot. The cast to
            // BusInterface requires the accessor owner to be that concrete type.
            if (!(accessor is IAttributeAccessor<IdentifierT> ident) || IsUnidentifiableDevice(ident.Value) || !IsSuitableSystemDevice(((BusInterface)accessor.Owner).Device.Type))
            {
                return false;
            }

            // This frees the old address before an edit, so ApplyAttributeAccessor can Add under
            // the new value. It returns false when no device held the address.
            return m_DevicesById.Remove(ident.Value);
        }

        /// <summary>
        /// Applies a changed identifier attribute to the managed devices.
        /// </summary>
        /// <param name="accessor"> Accessor that references the changed identifier attribute.</param>
        /// <param name="matchingDevices"> Unused here.</param>
        /// <param name="invalidDevices"> Unused here.</param>
        /// <param name="unattachableDevices"> Unused here.</param>
        /// <param name="appearingDevices"> Receives newly created devices.</param>
        /// <param name="changedDevices"> Receives changed devices.</param>
        /// <param name="unidentifiableDevices"> Receives devices that were removed.</param>
        public bool ApplyAttributeAccessor(IAttributeAccessorBase accessor,
                                            List<IInternalManagedDevice> matchingDevices,
                                            List<IInternalManagedDevice> invalidDevices,
                                            List<IInternalManagedDevice> unattachableDevices,
                                            List<IInternalManagedDevice> appearingDevices,
                                            List<IInternalManagedDevice> changedDevices,
                                            List<IInternalManagedDevice> unidentifiableDevices)
        {
            // The owner is cast to IBusInterface unconditionally, so every accessor passed in must
            // belong to a bus interface, even when the value type does not match.
            IAttributeAccessor<IdentifierT> ident = accessor as IAttributeAccessor<IdentifierT>;
            ISystemDevice systemDevice = ((IBusInterface)accessor.Owner).Device;

            // Accessors of another value type concern other beans and leave this state unchanged.
            if (ident == null || !IsSuitableSystemDevice(systemDevice.Type))
            {
                return false;
            }

            // This is the actual device.
            m_DevicesBySystemDevice.TryGetValue(systemDevice, out IInternalManagedDevice desiredDevice);

            IInternalManagedDevice foundDevice = null;

            // An unidentifiable new value never matches hardware, so foundDevice stays null and
            // the first branch treats it as a fresh address.
            if (!IsUnidentifiableDevice(ident.Value))
            {
                m_DevicesById.TryGetValue(ident.Value, out foundDevice);
            }

            // If no managed device is bound to the edited system device, the edit is ignored and
            // false is returned.
            if (desiredDevice != null)
            {
                // No device holds the new address, so the system device keeps its entry, and any
                // hardware it had is split off into its own device.
                if (foundDevice == null)
                {
                    // The current live device is captured before it is cleared, because it is
                    // needed below to build its replacement entry.
                    ILiveInterface<IdentifierT> liveDevice = desiredDevice.LiveDevice as ILiveInterface<IdentifierT>;

                    // New bus address. There is currently no matching device in the map.
                    desiredDevice.LiveDevice = null;

                    changedDevices.Add(desiredDevice);

                    // The lookup above just missed, so this Add cannot collide for an identifiable
                    // value. Unidentifiable values stay out of the map.
                    if (!IsUnidentifiableDevice(ident.Value))
                    {
                        m_DevicesById.Add(ident.Value, desiredDevice);
                    }

                    // Hardware that was paired under the old address stays visible as a separate,
                    // newly appearing device.
                    if (liveDevice != null)
                    {
                        liveDevice.RemoveSystemDevice();

                        IInternalManagedDevice updatedDesiredDevice = new ManagedDevice((IInternalDevicesManager)DevicesManager, (ILiveDevice)liveDevice, desiredDevice.DeviceType, m_EventSynchronizationTarget);

                        m_UnidentifiableDevices.Add(updatedDesiredDevice);

                        m_DevicesByLiveDevice[(ILiveDevice)liveDevice] = updatedDesiredDevice;
                        // This Add requires the live identifier to be absent from the map, or it
                        // throws ArgumentException. TouchIdentifier is what frees the old address.
                        m_DevicesById.Add(liveDevice.Identifier, updatedDesiredDevice);

                        liveDevice.RemoveSystemDevice();

                        appearingDevices.Add(updatedDesiredDevice);
                    }
                }
                else
                {
                    // The address has changed to a device we know. We need to swap the two devices.
                    desiredDevice.SystemDevice = null;

                    // Without hardware the old entry has nothing left to represent, so it is
                    // reported as unidentifiable and dropped from the list.
                    if (desiredDevice.LiveDevice == null)
                    {
                        m_UnidentifiableDevices.Remove(desiredDevice);

                        // This virtually removes the device, because we are unable to do anything with it.
                        unidentifiableDevices.Add(desiredDevice);
                    }
                    else
                    {
                        desiredDevice.LiveDevice.RemoveSystemDevice();

                        changedDevices.Add(desiredDevice);

                        // The old entry keeps its hardware, so it is indexed again under the
                        // hardware's own identifier.
                        if (desiredDevice.LiveDevice is ILiveInterface<IdentifierT> desiredLiveDevice)
                        {
                            m_DevicesById.Add(desiredLiveDevice.Identifier, desiredDevice);
                        }
                    }

                    // This must run before the Add calls below, because Dictionary.Add would
                    // otherwise throw on the still-present key.
                    m_DevicesBySystemDevice.Remove(systemDevice);

                    // We are to associate the system device with our found live device, because it was not used before.
                    if (foundDevice.SystemDevice == null)
                    {
                        foundDevice.SystemDevice = systemDevice;

                        // The configured name is replaced by the display name of the hardware that
                        // now owns the address.
                        systemDevice.Name = foundDevice.DisplayName;

                        m_DevicesBySystemDevice.Add(systemDevice, foundDevice);

                        // This assumes that foundDevice has a live device. A device found by
                        // identifier without a system device was registered by AddLiveDevice.
                        foundDevice.LiveDevice.AssignSystemDevice(systemDevice);

                        changedDevices.Add(foundDevice);
                    }
                    else
                    {
                        // This case actually converges to AddSystemDevice.
                        IInternalManagedDevice newDevice = new ManagedDevice((IInternalDevicesManager)DevicesManager, systemDevice, m_EventSynchronizationTarget);

                        m_UnidentifiableDevices.Add(newDevice);
                        m_DevicesBySystemDevice.Add(systemDevice, newDevice);

                        appearingDevices.Add(newDevice);
                    }
                }

                return true;
            }

            // No managed device is bound to the system device, so nothing changed.
            return false;
        }

        /// <summary>
        /// Updates bus line connection of the given device. This should only occur, if we adress a device this way, and not via any identifier. 
        /// </summary>
        /// <param name="managedDevice"> Managed device to update bus connection of.</param>
        /// <param name="systemDevice"> System device to write the identifier of the live device to.</param>
        public bool UpdateBusLineConnection(IInternalManagedDevice managedDevice, ISystemDevice systemDevice)
        {
            // Only suitable types are written, and only if the managed device's live device
            // carries an identifier of this type.
            if (!IsSuitableSystemDevice(managedDevice.DeviceType))
            {
                return false;
            }

            ILiveInterface<IdentifierT> device = managedDevice.LiveDevice as ILiveInterface<IdentifierT>;

            // The short-circuit skips the write when there is no live device, so an unpaired
            // device never overwrites the stored address.
            return device != null && WriteSystemDevice(systemDevice, device.Identifier);
        }

        /// <summary>
        /// Determines whether the given system device is unidentifiable. Returns null for unsuitable device types.
        /// </summary>
        /// <param name="systemDevice"> System device to check.</param>
        public bool? CheckForUnidentifiableDevice(ISystemDevice systemDevice)
        {
            // null means "not this bean's concern", which is distinct from false, meaning
            // identifiable.
            if (!IsSuitableSystemDevice(systemDevice.Type))
                return null;

            // The read result is ignored. On failure the identifier is whatever ReadSystemDevice
            // left in it, and that value decides the answer.
            ReadSystemDevice(systemDevice, out IdentifierT identifier);
            return IsUnidentifiableDevice(identifier);
        }

        #region IAbstractChangeBean

        /// <summary>
        /// Returns the device that is associated with the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to locate the related managed device for.</param>
        private IInternalManagedDevice LocateDeviceBySystemDevice(ISystemDevice systemDevice)
        {
            // Returns null when the system device is unknown, never throws.
            m_DevicesBySystemDevice.TryGetValue(systemDevice, out IInternalManagedDevice value);
            return value;
        }

        #endregion

        #region abstract

        /// <summary>
        /// Determines whether a new instance is to be created for the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to test.</param>
        /// <param name="dummy"> Returns an empty identifier if suitable.</param>
        public abstract bool SelectNewInstance(ISystemDevice systemDevice, out object dummy);

        /// <summary>
        /// Returns the accessor of the identifier attribute of the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to read.</param>
        public abstract IAttributeAccessorBase GetIdentifierAccessor(ISystemDevice systemDevice);

        /// <summary>
        /// Reads the identifier at the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to read.</param>
        /// <param name="identifier"> Returns the read identifier.</param>
        protected abstract bool ReadSystemDevice(ISystemDevice systemDevice, out IdentifierT identifier);

        /// <summary>
        /// Writes the given identifier to the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to write.</param>
        /// <param name="identifier"> Identifier to write.</param>
        protected abstract bool WriteSystemDevice(ISystemDevice systemDevice, IdentifierT identifier);

        /// <summary>
        /// Determines whether the device identified by the specified value is unidentifiable.
        /// </summary>
        /// <param name="deviceIdentifier"> A value representing the identifier of the device to be evaluated.</param>
        protected abstract bool IsUnidentifiableDevice(IdentifierT deviceIdentifier);

        /// <summary>
        /// Determines whether the given device type is an interface supported by the bus.
        /// </summary>
        /// <param name="deviceType"> Device type to evaluate.</param>
        protected abstract bool IsSuitableSystemDevice(ISystemDeviceType deviceType);

        #endregion
    }
}
