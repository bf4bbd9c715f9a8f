using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using System;
using System.Collections.Generic;

namespace Torverex.Devices
{
    /// <summary>
    /// Provides abstract implementation for normalized change beans. Normalized means that the managed devices
    /// are kept sorted.
    /// </summary>
    /// <typeparam name="IdentifierT"> Type used to identify individual devices. If this is a value type a nullable type is recommended.</typeparam>
    internal abstract class AbstractNormalizedChangeBean<IdentifierT> : IAbstractChangeBean
    {
        // We need the device manager to resolve types we do not yet know.
        private readonly IInternalDevicesManager m_DevicesManager;

        // Synchronizes events.
        private readonly ISynchronizationTarget m_EventSynchronizationTarget;

        // Maps IdentifierT keys to devices.
        private readonly Dictionary<IdentifierT, INormalizedManagedDevice> m_DevicesById;

        // Stores the managed devices, identifiable or not, in sorted order.
        private List<INormalizedManagedDevice> m_UnidentifiableDevices;

        // Dictionary to locate a desired device by associated live device.
        private Dictionary<ILiveDevice, INormalizedManagedDevice> m_DevicesByLiveDevice;

        // Dictionary to locate a desired device by associated system device.
        private Dictionary<ISystemDevice, INormalizedManagedDevice> m_DevicesBySystemDevice;

        #region construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devicesManager"> Reference to the devices manager that the bean is associated with.</param>
        /// <param name="synchronizationTarget"> Target to use for event synchronization.</param>
        protected AbstractNormalizedChangeBean(IInternalDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
        {
            // Same layout as the unsorted bean, but every insertion into the list is followed by a
            // Sort to keep it ordered.
            m_DevicesById = new Dictionary<IdentifierT, INormalizedManagedDevice>();
            m_UnidentifiableDevices = new List<INormalizedManagedDevice>();
            m_DevicesByLiveDevice = new Dictionary<ILiveDevice, INormalizedManagedDevice>();
            // System devices are looked up through SystemDeviceReferenceComparer, not the default
            // equality of ISystemDevice.
            m_DevicesBySystemDevice = new Dictionary<ISystemDevice, INormalizedManagedDevice>(new SystemDeviceReferenceComparer());

            m_DevicesManager = devicesManager;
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
            m_UnidentifiableDevices = managedDevices;
            m_DevicesByLiveDevice = liveDevices;
            m_DevicesBySystemDevice = systemDevices;
        }

        /// <summary>
        /// Adds a system device.
        /// </summary>
        /// <param name="systemDevice"> System device to add.</param>
        /// <param name="appearedDevices"> Receives devices without a live device.</param>
        /// <param name="updatedDevices"> Receives devices with a live device.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="disappearedDevices"> Unused here.</param>
        public bool AddSystemDevice(ISystemDevice systemDevice, List<IInternalManagedDevice> appearedDevices, List<IInternalManagedDevice> updatedDevices, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> disappearedDevices)
        {
            // A system device without a readable identifier is left to another bean.
            if (!ReadSystemDevice(systemDevice, out IdentifierT identifier))
            {
                return false;
            }

            INormalizedManagedDevice device = null;

            // Unidentifiable addresses are tracked only by system device and never enter
            // m_DevicesById.
            if (IsUnidentifiableDevice(identifier))
            {
                // Reuse any existing entry, so repeating the add for the same unidentifiable
                // system device creates no duplicate.
                device = LocateDeviceBySystemDevice(systemDevice);

                // Our unsuitable list does only contain unused references to the required device here.
                if (device == null)
                {
                    device = new NormalizedManagedDevice(m_DevicesManager, systemDevice, m_EventSynchronizationTarget);

                    m_UnidentifiableDevices.Add(device);
                    // List.Sort uses the elements' default comparison. It throws
                    // InvalidOperationException if INormalizedManagedDevice instances cannot be
                    // compared. Each insert costs a full sort, O(n log n).
                    m_UnidentifiableDevices.Sort();

                    m_DevicesBySystemDevice.Add(systemDevice, device);
                }
            }
            else
            {
                // An existing identifier means hardware or an earlier entry already claimed the
                // address, so that entry is reused.
                if (m_DevicesById.TryGetValue(identifier, out device))
                {
                    // If a unidentifiable device with a live device was already used here, and the
                    // claimed system device is actually the same as the locked system device, then
                    // this is a disconnect and connect event with same identity. We are then trying
                    // to reconnect the live device.
                    if (((IInternalManagedDevice)device).SystemDevice == null)
                    {
                        ((IInternalManagedDevice)device).SystemDevice = systemDevice;
                        ((IInternalManagedDevice)device).LiveDevice?.AssignSystemDevice(systemDevice);
                        // Reached only when the entry had lost its system device. Otherwise the
                        // map is left as it is and the device is merely reported.
                        m_DevicesBySystemDevice.Add(systemDevice, device);
                    }
                }
                else
                {
                    device = new NormalizedManagedDevice(m_DevicesManager, systemDevice, m_EventSynchronizationTarget);
                    m_DevicesById.Add(identifier, device);
                    m_UnidentifiableDevices.Add(device);
                    // The sort follows the Add immediately, so the list is never observed unsorted
                    // between calls.
                    m_UnidentifiableDevices.Sort();
                    m_DevicesBySystemDevice.Add(systemDevice, device);
                }
            }

            // No live device means a newly appeared device. A present live device means a changed
            // one.
            if (((IInternalManagedDevice)device).LiveDevice == null)
            {
                appearedDevices.Add((IInternalManagedDevice)device);
            }
            else
            {
                updatedDevices.Add((IInternalManagedDevice)device);
            }

            return true;
        }

        /// <summary>
        /// Adds a live device.
        /// </summary>
        /// <param name="liveDevice"> Live device to add.</param>
        /// <param name="deviceType"> Device type of the live device.</param>
        /// <param name="appearedDevices"> Receives newly created devices.</param>
        /// <param name="updatedDevices"> Receives known devices that got the live device.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="disappearedDevices"> Unused here.</param>
        /// <param name="systemDevice"> Returns the related system device if found.</param>
        public bool AddLiveDevice(ILiveDevice liveDevice,
                                  ISystemDeviceType deviceType,
                                  List<IInternalManagedDevice> appearedDevices,
                                  List<IInternalManagedDevice> updatedDevices,
                                  List<IInternalManagedDevice> devices,
                                  List<IInternalManagedDevice> disappearedDevices,
                                  out ISystemDevice systemDevice)
        {
            // Live devices with a different identifier type belong to another bean.
            ILiveInterface<IdentifierT> linterface = liveDevice as ILiveInterface<IdentifierT>;

            systemDevice = null;

            if (linterface == null)
            {
                return false;
            }

            // The suitability check runs before any lookup, so rejected types never touch the
            // maps.
            if (!IsSuitableSystemDevice(deviceType))
            {
                return false;
            }

            INormalizedManagedDevice device;

            // A known identifier means a system device waits for this hardware, and the hardware
            // is attached to that entry.
            if (!m_DevicesById.TryGetValue(linterface.Identifier, out device))
            {
                // Without a device type no managed device can be built, so unknown hardware with a
                // null type is refused.
                if (deviceType != null)
                {
                    device = new NormalizedManagedDevice(m_DevicesManager, (ILiveDevice)linterface, deviceType, m_EventSynchronizationTarget);

                    m_UnidentifiableDevices.Add(device);
                    // Re-sorting keeps the ordering rule after every insertion.
                    m_UnidentifiableDevices.Sort();
                    // Dictionary.Add throws if the live device is already mapped, so each live
                    // device is added only once.
                    m_DevicesByLiveDevice.Add(liveDevice, device);
                    m_DevicesById.Add(linterface.Identifier, device);

                    appearedDevices.Add((IInternalManagedDevice)device);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ((IInternalManagedDevice)device).LiveDevice = linterface;

                // The waiting system device, possibly null, is handed back to the caller.
                systemDevice = ((IInternalManagedDevice)device).SystemDevice;

                m_DevicesByLiveDevice.Add(liveDevice, device);

                updatedDevices.Add((IInternalManagedDevice)device);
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
            // Pairing happens only through identifiers here, so manual assignment is always
            // refused.
            return false;
        }

        /// <summary>
        /// Removes the system device.
        /// </summary>
        /// <param name="systemDevice"> System device to remove.</param>
        /// <param name="disappearedDevices"> Receives devices that were removed.</param>
        /// <param name="updatedDevices"> Receives devices that were updated.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="appearedDevices"> Unused here.</param>
        public bool RemoveSystemDevice(ISystemDevice systemDevice, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> updatedDevices, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> appearedDevices)
        {
            // Only system devices registered in this bean are handled. Others return false with no
            // changes.
            INormalizedManagedDevice device = LocateDeviceBySystemDevice(systemDevice);

            if (device == null)
            {
                return false;
            }

            // The identifier is read before removal, so a failed read leaves every map as it was.
            if (!ReadSystemDevice(systemDevice, out IdentifierT identifier))
            {
                return false;
            }

            // Removed first, so the search below cannot pick the device being detached.
            m_DevicesBySystemDevice.Remove(systemDevice);

            if (((IInternalManagedDevice)device).LiveDevice != null)
            {
                ((IInternalManagedDevice)device).SystemDevice = null;

                bool reassigned = false;

                // The cast assumes stored live devices implement ILiveInterface of this identifier
                // type, which AddLiveDevice guarantees.
                ILiveInterface<IdentifierT> liveDevice = (ILiveInterface<IdentifierT>)((IInternalManagedDevice)device).LiveDevice;
                liveDevice.RemoveSystemDevice();

                // Look for another system device that waits for this live device.
                foreach (KeyValuePair<ISystemDevice, INormalizedManagedDevice> pair in m_DevicesBySystemDevice)
                {
                    // Only entries without hardware qualify. object.Equals accepts null
                    // identifiers on either side.
                    if (((IInternalManagedDevice)pair.Value).LiveDevice == null && ReadSystemDevice(pair.Key, out IdentifierT otherIdentifier) && object.Equals(liveDevice.Identifier, otherIdentifier))
                    {
                        ((ManagedDevice)pair.Value).LiveDevice = liveDevice;
                        ((IInternalManagedDevice)pair.Value).LiveDevice.AssignSystemDevice(pair.Key);
                        m_DevicesByLiveDevice[(ILiveDevice)liveDevice] = pair.Value;
                        // Overwrites the identifier's owner with the waiting entry, and the old
                        // entry is reported as disappeared.
                        m_DevicesById[otherIdentifier] = pair.Value;
                        // Removing an element keeps the remaining order, so no re-sort is needed.
                        m_UnidentifiableDevices.Remove(device);

                        updatedDevices.Add((IInternalManagedDevice)pair.Value);
                        disappearedDevices.Add((IInternalManagedDevice)device);

                        reassigned = true;
                        break;
                    }
                }

                // No waiting system device was found, so the device stays as hardware only and
                // counts as updated.
                if (!reassigned)
                {
                    updatedDevices.Add((IInternalManagedDevice)device);
                }
            }
            else
            {
                // Unidentifiable devices were never in m_DevicesById.
                if (!IsUnidentifiableDevice(identifier))
                {
                    m_DevicesById.Remove(identifier);
                }

                // With neither side left, the entry leaves all structures.
                m_UnidentifiableDevices.Remove(device);

                disappearedDevices.Add((IInternalManagedDevice)device);
            }

            return true;
        }

        /// <summary>
        /// Removes the live device.
        /// </summary>
        /// <param name="liveDevice"> Live device to remove.</param>
        /// <param name="disappearedDevices"> Receives devices that were removed.</param>
        /// <param name="updatedDevices"> Receives devices that were updated.</param>
        /// <param name="devices"> Unused here.</param>
        /// <param name="appearedDevices"> Unused here.</param>
        public bool RemoveLiveDevice(ILiveDevice liveDevice, List<IInternalManagedDevice> disappearedDevices, List<IInternalManagedDevice> updatedDevices, List<IInternalManagedDevice> devices, List<IInternalManagedDevice> appearedDevices)
        {
            // Live devices with another identifier type are ignored.
            if (!(liveDevice is ILiveInterface<IdentifierT> linterface))
            {
                return false;
            }

            // Here merely live devices are handled. We need to know if the device has shutdown or is
            // merely malfunctioned. We can't do anything about it. So for now, we're searching within
            // our identifiable list of devices to remove, and we wouldn't delete it, otherwise.
            if (m_DevicesById.TryGetValue(linterface.Identifier, out INormalizedManagedDevice foundDevice))
            {
                // The live device's link is cleared before the managed device drops it, so neither
                // side points at the other.
                liveDevice.RemoveSystemDevice();

                ((ManagedDevice)foundDevice).LiveDevice = null;

                m_DevicesByLiveDevice.Remove(liveDevice);

                // The entry survives while configuration still references it.
                if (((IInternalManagedDevice)foundDevice).SystemDevice == null)
                {
                    m_UnidentifiableDevices.Remove(foundDevice);
                    m_DevicesById.Remove(linterface.Identifier);
                    disappearedDevices.Add((IInternalManagedDevice)foundDevice);
                }
                else
                {
                    updatedDevices.Add((IInternalManagedDevice)foundDevice);
                }

                return true;
            }

            // Unknown live devices change nothing.
            return false;
        }

        /// <summary>
        /// Touches an attribute of the given accessor assuming that the accessor references a change in the bus address.
        /// </summary>
        /// <param name="accessor"> Accessor that references an attribute of a system devices bus role connection.</param>
        public bool TouchIdentifier(IAttributeAccessorBase accessor)
        {
            IAttributeAccessor<IdentifierT> ident = accessor as IAttributeAccessor<IdentifierT>;
            // Only suitable devices with an identifiable address free their map slot. The owner
            // must be an IBusInterface.
            if (ident == null || IsUnidentifiableDevice(ident.Value) || !IsSuitableSystemDevice(((IBusInterface)accessor.Owner).Device.Type))
            {
                return false;
            }

            // This frees the old address so a later Add under the new value can succeed. It
            // returns false if no device held it.
            return m_DevicesById.Remove(ident.Value);
        }

        /// <summary>
        /// Applies a changed identifier attribute to the managed devices.
        /// </summary>
        /// <param name="accessor"> Accessor that references the changed identifier attribute.</param>
        /// <param name="appearingDevices"> Receives newly created devices.</param>
        /// <param name="changedDevices"> Receives changed devices.</param>
        /// <param name="unidentifiableDevices"> Receives devices that were removed.</param>
        /// <param name="matchingDevices"> Unused here.</param>
        /// <param name="invalidDevices"> Unused here.</param>
        /// <param name="unattachableDevices"> Unused here.</param>
        public bool ApplyAttributeAccessor(IAttributeAccessorBase accessor,
                                            List<IInternalManagedDevice> appearingDevices,
                                            List<IInternalManagedDevice> changedDevices,
                                            List<IInternalManagedDevice> unidentifiableDevices,
                                            List<IInternalManagedDevice> matchingDevices,
                                            List<IInternalManagedDevice> invalidDevices,
                                            List<IInternalManagedDevice> unattachableDevices)
        {
            IAttributeAccessor<IdentifierT> ident = accessor as IAttributeAccessor<IdentifierT>;
            // The owner is cast unconditionally, so every accessor must belong to a bus interface.
            ISystemDevice systemDevice = ((IBusInterface)accessor.Owner).Device;

            if (ident == null || !IsSuitableSystemDevice(systemDevice.Type))
            {
                return false;
            }

            // First of all we will attempt to locate the possibly updated device.
            m_DevicesBySystemDevice.TryGetValue(systemDevice, out INormalizedManagedDevice desiredDevice);

            // Next we will try to locate an already identified device with the possibly new bus address.
            INormalizedManagedDevice foundDevice = null;
            // An unidentifiable value never matches hardware, so foundDevice stays null.
            if (!IsUnidentifiableDevice(ident.Value))
            {
                m_DevicesById.TryGetValue(ident.Value, out foundDevice);
            }

            // Without an entry for the edited system device nothing changes and false is returned.
            if (desiredDevice != null)
            {
                if (foundDevice == null)
                {
                    // Captured before clearing, because this live device seeds the replacement
                    // entry below.
                    ILiveInterface<IdentifierT> liveDevice = ((IInternalManagedDevice)desiredDevice).LiveDevice as ILiveInterface<IdentifierT>;

                    // New bus address. There is currently no matching device in the map.
                    ((IInternalManagedDevice)desiredDevice).LiveDevice = null;

                    changedDevices.Add((IInternalManagedDevice)desiredDevice);

                    // The lookup just missed, so an identifiable value is absent and Add will not
                    // throw.
                    if (!IsUnidentifiableDevice(ident.Value))
                    {
                        m_DevicesById.Add(ident.Value, desiredDevice);
                    }

                    if (liveDevice != null)
                    {
                        // Disconnecting the live device from the network now.
                        (liveDevice as ILiveInterface)?.DisconnectEndpoints();
                        liveDevice.ResetBusInterfaces();

                        // The former hardware becomes its own device, keeping the device type of
                        // the entry it leaves.
                        INormalizedManagedDevice updatedDesiredDevice = new NormalizedManagedDevice(m_DevicesManager, (ILiveDevice)liveDevice, ((IManagedDevice)desiredDevice).DeviceType, m_EventSynchronizationTarget);

                        m_UnidentifiableDevices.Add(updatedDesiredDevice);
                        m_UnidentifiableDevices.Sort();

                        // We merely need to update the reference to this new device.
                        m_DevicesByLiveDevice[(ILiveDevice)liveDevice] = updatedDesiredDevice;
                        // Requires the live identifier to be absent from the map, or Add throws
                        // ArgumentException.
                        m_DevicesById.Add(liveDevice.Identifier, updatedDesiredDevice);

                        liveDevice.RemoveSystemDevice();

                        appearingDevices.Add((IInternalManagedDevice)updatedDesiredDevice);
                    }
                }
                else
                {
                    // The address has changed to a device we know. We need to abort and swap the two devices.
                    ((IInternalManagedDevice)desiredDevice).SystemDevice = null;

                    // Without hardware the old entry represents nothing, so it is reported as
                    // unidentifiable and dropped from the list.
                    if (((IInternalManagedDevice)desiredDevice).LiveDevice == null)
                    {
                        m_UnidentifiableDevices.Remove(desiredDevice);

                        // This virtually removes the device, because we are unable to do anything with it.
                        unidentifiableDevices.Add((IInternalManagedDevice)desiredDevice);
                    }
                    else
                    {
                        ((IInternalManagedDevice)desiredDevice).LiveDevice.RemoveSystemDevice();

                        changedDevices.Add((IInternalManagedDevice)desiredDevice);

                        // The old entry keeps its hardware and is indexed again under the
                        // hardware's own identifier.
                        if (((IInternalManagedDevice)desiredDevice).LiveDevice is ILiveInterface<IdentifierT> desiredLiveDevice)
                        {
                            m_DevicesById.Add(desiredLiveDevice.Identifier, desiredDevice);
                        }
                    }

                    // Must precede the Add calls below, or Dictionary.Add throws on the existing
                    // key.
                    m_DevicesBySystemDevice.Remove(systemDevice);

                    // We are to associate the system device with our found live device, because it was not used before.
                    if (((IInternalManagedDevice)foundDevice).SystemDevice == null)
                    {
                        ((IInternalManagedDevice)foundDevice).SystemDevice = systemDevice;

                        m_DevicesBySystemDevice.Add(systemDevice, foundDevice);

                        ((IInternalManagedDevice)foundDevice).LiveDevice.AssignSystemDevice(systemDevice);

                        changedDevices.Add((IInternalManagedDevice)foundDevice);
                    }
                    else
                    {
                        // This case actually converges to AddSystemDevice.
                        INormalizedManagedDevice newDevice = new NormalizedManagedDevice(m_DevicesManager, systemDevice, m_EventSynchronizationTarget);

                        m_UnidentifiableDevices.Add(newDevice);
                        m_UnidentifiableDevices.Sort();
                        m_DevicesBySystemDevice.Add(systemDevice, newDevice);

                        appearingDevices.Add((IInternalManagedDevice)newDevice);
                    }
                }

                return true;
            }

            // No entry for the system device, so nothing changed.
            return false;
        }

        /// <summary>
        /// Updates bus line connection of the given device. This should only occur, if we adress a device this way, and not via any identifier. 
        /// </summary>
        /// <param name="managedDevice"> Managed device to update bus connection of.</param>
        /// <param name="systemDevice"> System device to write the identifier of the live device to.</param>
        public bool UpdateBusLineConnection(IInternalManagedDevice managedDevice, ISystemDevice systemDevice)
        {
            // Writes only for suitable types and only when the live device carries this bean's
            // identifier type.
            if (!IsSuitableSystemDevice(managedDevice.DeviceType))
            {
                return false;
            }

            ILiveInterface<IdentifierT> device = managedDevice.LiveDevice as ILiveInterface<IdentifierT>;

            // The short-circuit skips the write for unpaired devices, so their stored address is
            // not overwritten.
            return device != null && WriteSystemDevice(systemDevice, device.Identifier);
        }

        /// <summary>
        /// Determines whether the given system device is unidentifiable. Returns null for unsuitable device types.
        /// </summary>
        /// <param name="systemDevice"> System device to check.</param>
        public bool? CheckForUnidentifiableDevice(ISystemDevice systemDevice)
        {
            // null means not handled by this bean, as opposed to false, which means identifiable.
            if (!IsSuitableSystemDevice(systemDevice.Type))
                return null;

            // The read result is ignored. Whatever identifier it leaves decides the answer.
            ReadSystemDevice(systemDevice, out IdentifierT identifier);
            return IsUnidentifiableDevice(identifier);
        }

        #region IAbstractChangeBean

        /// <summary>
        /// Returns the device that is associated with the given system device.
        /// </summary>
        /// <param name="systemDevice"> System device to locate the related managed device for.</param>
        private INormalizedManagedDevice LocateDeviceBySystemDevice(ISystemDevice systemDevice)
        {
            // Returns null for unknown system devices instead of throwing.
            m_DevicesBySystemDevice.TryGetValue(systemDevice, out INormalizedManagedDevice value);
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
