/*
 * Pairs configured system devices with detected live devices by an identifier of type TIdentifier.
 * It keeps one managed device per pairing and reports each change through the persistent added,
 * changed and removed lists the caller passes in. Subclasses define how the identifier is read
 * from and written to a system device, what counts as empty, and which device types apply. Cycle
 * must run before the handlers, because it swaps in the caller's shared managed-device list and
 * live and system maps. The identifier map stays private to this instance. All non-persistent list
 * and map arguments are ignored here.
 */
using System.Linq;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using A;

namespace Torverex.Devices.DeviceManagement
{
	internal abstract class GenericDeviceManager<TIdentifier>
		: IGenericDeviceManager
	{
		/// <summary>
		/// Cast to DevicesManager whenever a ManagedDevice is created, so the instance passed in
		/// must be of that concrete type or the cast throws.
		/// </summary>
		protected readonly IDevicesManager m_devicesManager;
		/// <summary>
		/// Handed to every ManagedDevice this manager creates.
		/// </summary>
		private readonly ISynchronizationTarget m_synchronizationTarget;

		/// <summary>
		/// Maps identifiers to managed devices. Cycle does not replace it, so its entries persist
		/// across cycles.
		/// </summary>
		private readonly Dictionary<TIdentifier, IManagedDeviceInternal> m_deviceMap = new Dictionary<TIdentifier, IManagedDeviceInternal>();
		/// <summary>
		/// These start out as empty placeholders and are replaced by the caller's shared
		/// collections in Cycle. Devices created later go into whichever collection is current.
		/// </summary>
		private List<IManagedDeviceInternal> m_managedDevices = new List<IManagedDeviceInternal>();
		private Dictionary<ILiveDevice, IManagedDeviceInternal> m_liveDevices = new Dictionary<ILiveDevice, IManagedDeviceInternal>();
		/// <summary>
		/// Built with SystemDeviceEqualityComparer, but Cycle replaces this map with the caller's,
		/// which uses whatever comparer the caller chose.
		/// </summary>
		private Dictionary<ISystemDevice, IManagedDeviceInternal> m_systemDevices = new Dictionary<ISystemDevice, IManagedDeviceInternal>(new SystemDeviceEqualityComparer());

		public abstract bool TryGetDefaultIdentifierValue(ISystemDevice systemDevice, out object newIdentifier);

		public abstract IAttributeAccessorBase GetIdentifierAccessor(ISystemDevice systemDevice);

		protected abstract bool TryGetIdentifier(ISystemDevice systemDevice, out TIdentifier identifier);

		protected abstract bool TrySetIdentifier(ISystemDevice systemDevice, TIdentifier identifier);

		protected abstract bool IsEmptyIdentifier(TIdentifier identifier);

		protected abstract bool ValidateSystemDeviceType(ISystemDeviceType systemDeviceType);

		protected GenericDeviceManager(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
		{
			m_devicesManager = devicesManager;
			m_synchronizationTarget = synchronizationTarget;
		}

		/// <summary>
		/// Rebinds the three working collections to the caller's persistent ones by reference.
		/// Every later add and remove here is therefore visible to the caller and to any other
		/// manager sharing them.
		/// </summary>
		public void Cycle(List<INonPersistentManagedDevice> nonPersistentDevices, Dictionary<ILiveDevice, INonPersistentManagedDevice> nonPersistentLiveDevices,
			Dictionary<ISystemDevice, INonPersistentManagedDevice> nonPersistentSystemDevices, List<IManagedDeviceInternal> managedDevices,
			Dictionary<ILiveDevice, IManagedDeviceInternal> liveDevices, Dictionary<ISystemDevice, IManagedDeviceInternal> systemDevices)
		{
			m_managedDevices = managedDevices;
			m_liveDevices = liveDevices;
			m_systemDevices = systemDevices;
		}

		/// <summary>
		/// Registers a system device. Returns false when the subclass cannot read an identifier.
		/// Otherwise it finds or creates the managed device, then reports it as added when no live
		/// device is paired, or as changed when one is.
		/// </summary>
		public bool HandleAddedSystemDevice(ISystemDevice systemDevice, List<IManagedDeviceInternal> addedNonPersistentDevices, List<IManagedDeviceInternal> changedNonPersistentDevices,
			List<IManagedDeviceInternal> addedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			// retrieve the identifier of the device
			TIdentifier identifier;

			if (!TryGetIdentifier(systemDevice, out identifier))
			{
				return false;
			}

			// attempt to pair the system device up with a live device by identifier
			IManagedDeviceInternal device;

			// A non-empty identifier is matched against the identifier map. The map may hold a
			// managed device created earlier for a live device with that identifier.
			if (!IsEmptyIdentifier(identifier))
			{
				if (m_deviceMap.TryGetValue(identifier, out device))
				{
					// A managed device that already has a system device keeps it. The incoming one
					// is neither mapped nor attached, yet the device is still reported below.
					if (device.SystemDevice == null)
					{
						device.SystemDevice = systemDevice;
						device.LiveDevice?.AssignSystemDevice(systemDevice);
						m_systemDevices.Add(systemDevice, device);
					}
				}
				else
				{
					device = new ManagedDevice((DevicesManager)m_devicesManager, systemDevice, m_synchronizationTarget);
					m_deviceMap.Add(identifier, device);
					m_managedDevices.Add(device);
					m_systemDevices.Add(systemDevice, device);
				}
			}
			else
			{
				// find any orphaned system device that was previously disconnected from its live device
				device = FindManagedDeviceForSystemDevice(systemDevice);

				// probably a new device that's in offline mode, so create a managed device for the system device
				if (device == null)
				{
					device = new ManagedDevice((DevicesManager)m_devicesManager, systemDevice, m_synchronizationTarget);
					m_managedDevices.Add(device);
					m_systemDevices.Add(systemDevice, device);
				}
			}

			// did we find/create a managed device?
			if (device.LiveDevice == null)
			{
				// A device counts as added whenever it has no live device, even when it was found
				// rather than created, such as an orphan already in the system map.
				addedDevices.Add(device);
			}
			else
			{
				changedDevices.Add(device);
			}

			return true;
		}

		/// <summary>
		/// Registers a live device that implements IIdentifiable&lt;TIdentifier&gt;. It joins the
		/// live device to the managed device keyed by its identifier, or else creates one with the
		/// fallback type and reports it as added. systemDevice is set only when joining, to the
		/// partner's current system device, which may be null.
		/// </summary>
		public bool HandleAddedLiveDevice(ILiveDevice liveDevice, ISystemDeviceType fallbackSystemDeviceType, List<IManagedDeviceInternal> addedNonPersistentDevices,
			List<IManagedDeviceInternal> changedNonPersistentDevices, List<IManagedDeviceInternal> addedDevices, List<IManagedDeviceInternal> changedDevices, out ISystemDevice systemDevice)
		{
			var identifiable = liveDevice as IIdentifiable<TIdentifier>;
			systemDevice = null;

			if (identifiable == null)
			{
				return false;
			}

			// The fallback type goes through the subclass check so that a manager can decline live
			// devices of types it does not handle.
			if (!ValidateSystemDeviceType(fallbackSystemDeviceType))
			{
				return false;
			}

			// attempt to pair the live device up with a system device by identifier
			IManagedDeviceInternal device;

			// An empty identifier skips the lookup, so each such live device gets its own managed
			// device instead of joining another.
			if (IsEmptyIdentifier(identifiable.Identifier) || !m_deviceMap.TryGetValue(identifiable.Identifier, out device))
			{
				// no existing managed device corresponds to the live device, so create a new managed device
				if (fallbackSystemDeviceType != null)
				{
					device = new ManagedDevice((DevicesManager)m_devicesManager, liveDevice, fallbackSystemDeviceType, m_synchronizationTarget);

					m_managedDevices.Add(device);
					m_liveDevices.Add(liveDevice, device);
					// Only a non-empty identifier is indexed. A device with an empty identifier
					// stays reachable through the live map alone.
					if (!IsEmptyIdentifier(identifiable.Identifier))
					{
						m_deviceMap.Add(identifiable.Identifier, device);
					}

					addedDevices.Add(device);
				}
				else
				{
					return false;
				}
			}
			else
			{
				device.LiveDevice = identifiable;
				systemDevice = device.SystemDevice;

				// Dictionary.Add throws if this live device is already in the live map.
				m_liveDevices.Add(liveDevice, device);

				changedDevices.Add(device);
			}

			return true;
		}

        /// <summary>
        /// Virtual so that a subclass can take placeholder system devices; the base declines every
        /// one.
        /// </summary>
        public virtual bool HandleAddedPlaceholderSystemDevice(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IManagedDeviceInternal> addedNonPersistentDevices,
			List<IManagedDeviceInternal> changedNonPersistentDevices, List<IManagedDeviceInternal> addedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			return false;
		}

		/// <summary>
		/// Unregisters a system device. A paired live device moves to another unpaired system
		/// device with an equal identifier, and the old managed device is then reported removed. If
		/// no such system device exists, the live device stays and the old managed device is
		/// reported changed. An unpaired managed device is removed together with its identifier
		/// entry.
		/// </summary>
		public bool HandleRemovedSystemDevice(ISystemDevice systemDevice, List<IManagedDeviceInternal> removedNonPersistentDevices, List<IManagedDeviceInternal> changedNonPersistentDevices,
			List<IManagedDeviceInternal> removedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			var managedDevice = FindManagedDeviceForSystemDevice(systemDevice);

			if (managedDevice == null)
			{
				return false;
			}

			// retrieve the identifier of the device
			TIdentifier identifier;

			// The identifier is read from the system device's current attribute, not the value it
			// had when added.
			if (!TryGetIdentifier(systemDevice, out identifier))
			{
				return false;
			}

			// remove the system device from the map
			m_systemDevices.Remove(systemDevice);

			// the device has been paired, so we disconnect it first
			if (managedDevice.LiveDevice != null)
			{
				// disconnect the live device from the system device
				managedDevice.SystemDevice = null;
				// Records whether the live device found a new system device in the loop below.
				var ping = false;

				var liveDevice = (IIdentifiable<TIdentifier>) managedDevice.LiveDevice;

				liveDevice.RemoveSystemDevice();

				// attempt to pair the live device up with another system device
				foreach (var device in m_systemDevices)
				{
					TIdentifier mapIdentifier;

					// Skips candidates that already have a live device, have no readable
					// identifier, or hold a different one. Comparison uses object.Equals, so a
					// match needs TIdentifier's value equality.
					if (device.Value.LiveDevice != null || !TryGetIdentifier(device.Key, out mapIdentifier) || !Equals(liveDevice.Identifier, mapIdentifier))
					{
						continue;
					}

					device.Value.LiveDevice = liveDevice;
					device.Value.LiveDevice.AssignSystemDevice(device.Key);
					// Indexer assignment overwrites the live-map and identifier-map entries that
					// still point at the old managed device.
					m_liveDevices[(ILiveDevice)liveDevice] = device.Value;
					m_deviceMap[mapIdentifier] = device.Value;

					m_managedDevices.Remove(managedDevice);
					changedDevices.Add(device.Value);
					removedDevices.Add(managedDevice);
					ping = true;

					break;
				}

				// With no match, the managed device keeps only its live device and stays listed.
				if (!ping)
				{
					changedDevices.Add(managedDevice);
				}
			}
			else // no live device was paired with the system device
			{
				// remove the live device from the map
				if (!IsEmptyIdentifier(identifier))
				{
					m_deviceMap.Remove(identifier);
				}

				m_managedDevices.Remove(managedDevice);
				removedDevices.Add(managedDevice);
			}

			return true;
		}

		/// <summary>
		/// Unregisters a live device. Its managed device is found by identifier or, for an empty
		/// identifier, through the live map. The managed device is removed when no system device
		/// remains and reported changed otherwise. Returns false when the device is not
		/// identifiable or not known here.
		/// </summary>
		public bool HandleRemovedLiveDevice(ILiveDevice liveDevice, List<IManagedDeviceInternal> removedNonPersistentDevices, List<IManagedDeviceInternal> changedNonPersistentDevices,
			List<IManagedDeviceInternal> removedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			var identifiable = liveDevice as IIdentifiable<TIdentifier>;

			if (identifiable == null)
			{
				return false;
			}

			IManagedDeviceInternal managedDevice;

			// A live device with an empty identifier was not indexed when added, so its lookup
			// falls back to the live-map entry made at that time.
			if (m_deviceMap.TryGetValue(identifiable.Identifier, out managedDevice) || (IsEmptyIdentifier(identifiable.Identifier) && m_liveDevices.TryGetValue(liveDevice, out managedDevice)))
			{
				// disconnect the system device from the live device
                liveDevice.RemoveSystemDevice();
				managedDevice.LiveDevice = null;
				m_liveDevices.Remove(liveDevice);

				if (managedDevice.SystemDevice == null)
				{
					// remove the managed device from and system device maps
					m_managedDevices.Remove(managedDevice);
					m_deviceMap.Remove(identifiable.Identifier);
					removedDevices.Add(managedDevice);
				}
				else
				{
					changedDevices.Add(managedDevice);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Drops the identifier entry for a non-empty TIdentifier value on an accepted device type,
		/// and returns whether an entry was removed. The owner must be a BusInterface, or the cast
		/// throws.
		/// </summary>
		public bool HandleRemovedAttribute(IAttributeAccessorBase accessor)
        {
            var attributeAccessor = accessor as IAttributeAccessor<TIdentifier>;

			if (attributeAccessor == null || IsEmptyIdentifier(attributeAccessor.Value) || !ValidateSystemDeviceType(((BusInterface)accessor.Owner).Device.Type))
			{
				return false;
			}

			return m_deviceMap.Remove(attributeAccessor.Value);
		}

		/// <summary>
		/// Re-pairs a system device after its identifier attribute changed. If no managed device
		/// owns the new value, the old one keeps the system device and takes the new key, and its
		/// live device moves to a freshly created managed device. If another managed device owns
		/// the value, the system device moves there, or to a new managed device when that one is
		/// already paired. The old managed device then keeps only its live device or is removed.
		/// </summary>
		public bool HandleChangedAttribute(IAttributeAccessorBase accessor, List<IManagedDeviceInternal> addedNonPersistentDevices, List<IManagedDeviceInternal> changedNonPersistentDevices,
			List<IManagedDeviceInternal> removedNonPersistentDevices, List<IManagedDeviceInternal> addedDevices, List<IManagedDeviceInternal> changedDevices, List<IManagedDeviceInternal> removedDevices)
        {
            var attributeAccessor = accessor as IAttributeAccessor<TIdentifier>;
            var owner = ((IBusInterface)accessor.Owner).Device;

            if (attributeAccessor == null || !ValidateSystemDeviceType(owner.Type))
			{
				return false;
			}

			var oldManagedDevice = FindManagedDeviceForSystemDevice(owner);
			IManagedDeviceInternal newManagedDevice = null;

			if (!IsEmptyIdentifier(attributeAccessor.Value))
			{
				// Empty values are not looked up, so a change to an empty value always takes the
				// first branch below.
				m_deviceMap.TryGetValue(attributeAccessor.Value, out newManagedDevice);
			}

			if (oldManagedDevice != null)
			{
				if (newManagedDevice == null)
				{
					var oldLiveDevice = oldManagedDevice.LiveDevice as IIdentifiable<TIdentifier>;
					oldManagedDevice.LiveDevice = null;
					changedDevices.Add(oldManagedDevice);

					if (!IsEmptyIdentifier(attributeAccessor.Value))
					{
						// The lookup above found no entry for this value, so this Add cannot
						// collide.
						m_deviceMap.Add(attributeAccessor.Value, oldManagedDevice);
					}

					if (oldLiveDevice != null)
					{
						oldLiveDevice.RemoveSystemDevice();

						// The detached live device gets its own managed device carrying the old
						// device type, and the live map is repointed to it.
						var newLiveDevice = new ManagedDevice((DevicesManager)m_devicesManager, (ILiveDevice)oldLiveDevice, oldManagedDevice.DeviceType, m_synchronizationTarget);

						m_managedDevices.Add(newLiveDevice);

						m_liveDevices[(ILiveDevice)oldLiveDevice] = newLiveDevice;
						m_deviceMap.Add(oldLiveDevice.Identifier, newLiveDevice);
						oldLiveDevice.RemoveSystemDevice();
						addedDevices.Add(newLiveDevice);
					}
				}
				else
				{
					oldManagedDevice.SystemDevice = null;

					if (oldManagedDevice.LiveDevice == null)
					{
						m_managedDevices.Remove(oldManagedDevice);
						removedDevices.Add(oldManagedDevice);
					}
					else
					{
						oldManagedDevice.LiveDevice.RemoveSystemDevice();
						changedDevices.Add(oldManagedDevice);
						var nonEmptyLiveDevice = oldManagedDevice.LiveDevice as IIdentifiable<TIdentifier>;

						if (nonEmptyLiveDevice != null)
						{
							m_deviceMap.Add(nonEmptyLiveDevice.Identifier, oldManagedDevice);
						}
					}

					// The system device's map entry is dropped here and re-added below under its
					// new managed device.
					m_systemDevices.Remove(owner);

					if (newManagedDevice.SystemDevice == null)
					{
						newManagedDevice.SystemDevice = owner;
						// The system device takes the display name of the managed device it joins.
						owner.Name = newManagedDevice.DisplayName;
						m_systemDevices.Add(owner, newManagedDevice);
						newManagedDevice.LiveDevice.AssignSystemDevice(owner);
						changedDevices.Add(newManagedDevice);
					}
					else
					{
						// When the matching managed device already has a system device, this one
						// gets a separate managed device instead of displacing it.
						var newSystemDevice = new ManagedDevice((DevicesManager)m_devicesManager, owner, m_synchronizationTarget);

						m_managedDevices.Add(newSystemDevice);

						m_systemDevices.Add(owner, newSystemDevice);
						addedDevices.Add(newSystemDevice);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// TrySetIdentifier writes the live identifier onto the system device as a side effect, so
		/// a true result leaves the system device changed.
		/// </summary>
		public bool IsSystemDeviceCompatible(IManagedDeviceInternal managedDevice, ISystemDevice systemDevice)
		{
			if (!ValidateSystemDeviceType(managedDevice.DeviceType))
			{
				return false;
			}

			var identifiable = managedDevice.LiveDevice as IIdentifiable<TIdentifier>;

			return identifiable != null && TrySetIdentifier(systemDevice, identifiable.Identifier);
		}

		/// <summary>
		/// Returns null for types this manager does not handle, and otherwise whether the
		/// identifier is empty. A failed read counts by the value the subclass leaves in the out
		/// parameter; DaliDeviceManager leaves DaliDeviceAddress.Empty, which counts as empty.
		/// </summary>
		public bool? SystemDeviceCreates(ISystemDevice systemDevice)
		{
			if (!ValidateSystemDeviceType(systemDevice.Type))
			{
				return null;
			}

			TIdentifier identifier;
			TryGetIdentifier(systemDevice, out identifier);

			return IsEmptyIdentifier(identifier);
		}

		/// <summary>
		/// Returns null when the system device is not in the current system map.
		/// </summary>
		IManagedDeviceInternal FindManagedDeviceForSystemDevice(ISystemDevice systemDevice)
		{
			IManagedDeviceInternal managedDevice;
			m_systemDevices.TryGetValue(systemDevice, out managedDevice);

			return managedDevice;
		}
	}
}
