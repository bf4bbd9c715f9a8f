/*
 * Runs the same identifier-based pairing of system and live devices as the generic manager, but
 * over the non-persistent collections that Cycle hands over. It reports only through the
 * non-persistent added, changed and removed lists and ignores the persistent ones. Managed devices
 * are NonPersistentManagedDevice instances, and the shared list is re-sorted after every
 * insertion. Live devices are looked up and indexed by identifier even when it is empty, and on
 * removal they are found through the identifier map only. Cycle must run first so that the
 * handlers act on the caller's collections.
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
	/// <summary>
	/// Device manager for non-persistent devices.
	/// </summary>
	internal abstract class NonPersistentDeviceManager<TIdentifier> : IGenericDeviceManager
	{
		/// <summary>
		/// Held as the concrete DevicesManager, so no cast is needed when creating
		/// NonPersistentManagedDevice instances.
		/// </summary>
		private readonly DevicesManager m_devicesManager;
		private readonly ISynchronizationTarget m_synchronizationTarget;

		/// <summary>
		/// A private identifier index that Cycle leaves in place, so its entries outlive each
		/// cycle.
		/// </summary>
		private readonly Dictionary<TIdentifier, INonPersistentManagedDevice> m_deviceMap = new Dictionary<TIdentifier, INonPersistentManagedDevice>();
		/// <summary>
		/// Sorted with the default comparer after each Add, which requires the stored devices to be
		/// comparable; List.Sort throws InvalidOperationException otherwise.
		/// </summary>
		private List<INonPersistentManagedDevice> m_managedDevices = new List<INonPersistentManagedDevice>();
		private Dictionary<ILiveDevice, INonPersistentManagedDevice> m_liveDevices = new Dictionary<ILiveDevice, INonPersistentManagedDevice>();
		/// <summary>
		/// Replaced in Cycle by the caller's map, whose comparer the caller chose.
		/// </summary>
		private Dictionary<ISystemDevice, INonPersistentManagedDevice> m_systemDevices = new Dictionary<ISystemDevice, INonPersistentManagedDevice>(new SystemDeviceEqualityComparer());

		public abstract bool TryGetDefaultIdentifierValue(ISystemDevice systemDevice, out object newIdentifier);

		public abstract IAttributeAccessorBase GetIdentifierAccessor(ISystemDevice systemDevice);

		protected abstract bool TryGetIdentifier(ISystemDevice systemDevice, out TIdentifier identifier);

		protected abstract bool TrySetIdentifier(ISystemDevice systemDevice, TIdentifier identifier);

		protected abstract bool IsEmptyIdentifier(TIdentifier identifier);

		protected abstract bool ValidateSystemDeviceType(ISystemDeviceType systemDeviceType);

        protected NonPersistentDeviceManager(DevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
		{
			m_devicesManager = devicesManager;
			m_synchronizationTarget = synchronizationTarget;
		}

		/// <summary>
		/// Binds the working collections by reference to the caller's non-persistent ones; the
		/// persistent arguments are ignored.
		/// </summary>
		public void Cycle(List<INonPersistentManagedDevice> nonPersistentDevices, Dictionary<ILiveDevice, INonPersistentManagedDevice> nonPersistentLiveDevices,
			Dictionary<ISystemDevice, INonPersistentManagedDevice> nonPersistentSystemDevices, List<IManagedDeviceInternal> managedDevices,
			Dictionary<ILiveDevice, IManagedDeviceInternal> liveDevices, Dictionary<ISystemDevice, IManagedDeviceInternal> systemDevices)
		{
			m_managedDevices = nonPersistentDevices;
			m_liveDevices = nonPersistentLiveDevices;
			m_systemDevices = nonPersistentSystemDevices;
		}

		/// <summary>
		/// Returns false when no identifier can be read. Otherwise it finds or creates the managed
		/// device and reports it in the non-persistent lists: added when no live device is paired,
		/// changed when one is.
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
			INonPersistentManagedDevice device;

			if (!IsEmptyIdentifier(identifier))
			{
				// A match is usually a device created earlier for a live device with this
				// identifier. If that device already has a system device, the new one is left
				// unmapped and unattached.
				if (m_deviceMap.TryGetValue(identifier, out device))
				{
					if (device.SystemDevice == null)
					{
						device.SystemDevice = systemDevice;
						device.LiveDevice?.AssignSystemDevice(systemDevice);
						m_systemDevices.Add(systemDevice, device);
					}
				}
				else
				{
					device = new NonPersistentManagedDevice(m_devicesManager, systemDevice, m_synchronizationTarget);
					m_deviceMap.Add(identifier, device);
					m_managedDevices.Add(device);
					// Re-sorting right after each Add keeps the shared list ordered for every
					// reader.
					m_managedDevices.Sort();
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
					device = new NonPersistentManagedDevice(m_devicesManager, systemDevice, m_synchronizationTarget);
					m_managedDevices.Add(device);
					m_managedDevices.Sort();
					m_systemDevices.Add(systemDevice, device);
				}
			}

			// did we find/create a managed device?
			if (device.LiveDevice == null)
			{
				// Found orphans without a live device are reported as added, just like newly
				// created devices.
				addedNonPersistentDevices.Add(device);
			}
			else
			{
				changedNonPersistentDevices.Add(device);
			}

			return true;
		}

		/// <summary>
		/// Joins a live device to the managed device keyed by its identifier, or creates a
		/// NonPersistentManagedDevice with the fallback type. Returns false for non-identifiable
		/// devices, rejected types or a missing fallback type.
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

			if (!ValidateSystemDeviceType(fallbackSystemDeviceType))
			{
				return false;
			}
			// attempt to pair the live device up with a system device by identifier
			INonPersistentManagedDevice device;

			// Empty identifiers are looked up and indexed like any other. A second live device
			// with the same empty value therefore finds the first one's managed device and joins
			// it instead of getting its own.
			if (!m_deviceMap.TryGetValue(identifiable.Identifier, out device))
			{
				// no existing managed device corresponds to the live device, so create a new managed device
				if (fallbackSystemDeviceType != null)
				{
					device = new NonPersistentManagedDevice(m_devicesManager, liveDevice, fallbackSystemDeviceType, m_synchronizationTarget);

					m_managedDevices.Add(device);
					m_managedDevices.Sort();
					m_liveDevices.Add(liveDevice, device);
					m_deviceMap.Add(identifiable.Identifier, device);

					addedNonPersistentDevices.Add(device);
				}
				else
				{
					return false;
				}
			}
			else
			{
				device.LiveDevice = identifiable;
				// The caller receives the partner's system device, which is null when the managed
				// device has none yet.
				systemDevice = device.SystemDevice;

				// Dictionary.Add throws if this live device is already in the live map.
				m_liveDevices.Add(liveDevice, device);

				changedNonPersistentDevices.Add(device);
			}

			return true;
		}

        /// <summary>
        /// Non-virtual and always declining, so this manager never handles placeholder system
        /// devices.
        /// </summary>
        public bool HandleAddedPlaceholderSystemDevice(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IManagedDeviceInternal> addedNonPersistentDevices,
			List<IManagedDeviceInternal> changedNonPersistentDevices, List<IManagedDeviceInternal> addedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			//Does not support this.
			return false;
		}

		/// <summary>
		/// Detaches a system device. A paired live device moves to another unpaired system device
		/// with an equal identifier, or else stays on its managed device, which is reported
		/// changed. An unpaired managed device is removed along with its identifier entry.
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

			// The identifier comes from the system device's current attribute value.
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
				// Set once the live device has been handed to another system device.
				var ping = false;

				var liveDevice = (IIdentifiable<TIdentifier>)managedDevice.LiveDevice;

				liveDevice.RemoveSystemDevice();

				// attempt to pair the live device up with another system device
				foreach (var device in m_systemDevices)
				{
					TIdentifier mapIdentifier;

					// A candidate must have no live device and carry an identifier equal by
					// object.Equals to the live device's.
					if (device.Value.LiveDevice != null || !TryGetIdentifier(device.Key, out mapIdentifier) || !Equals(liveDevice.Identifier, mapIdentifier))
					{
						continue;
					}

					((ManagedDevice)device.Value).LiveDevice = liveDevice;
					device.Value.LiveDevice.AssignSystemDevice(device.Key);
					// Repoints both the live-map entry and the identifier entry from the old
					// managed device to the candidate.
					m_liveDevices[(ILiveDevice)liveDevice] = device.Value;
					m_deviceMap[mapIdentifier] = device.Value;

					// The old managed device leaves the list and is reported removed, while the
					// candidate is reported changed.
					m_managedDevices.Remove(managedDevice);
					changedNonPersistentDevices.Add(device.Value);
					removedNonPersistentDevices.Add(managedDevice);
					ping = true;

					break;
				}

				if (!ping)
				{
					// With no match, the managed device keeps its live device and stays listed.
					changedNonPersistentDevices.Add(managedDevice);
				}
			}
			else // no live device was paired with the system device
			{
				// remove the live device from the map
				if (!IsEmptyIdentifier(identifier))
				{
					// Only a non-empty identifier is removed from the index.
					m_deviceMap.Remove(identifier);
				}

				m_managedDevices.Remove(managedDevice);
				removedNonPersistentDevices.Add(managedDevice);
			}
			
			return true;
		}

		/// <summary>
		/// Detaches a live device found through the identifier map only. There is no live-map
		/// fallback, so an unkeyed identifier returns false. The managed device is removed when it
		/// has no system device and reported changed otherwise.
		/// </summary>
		public bool HandleRemovedLiveDevice(ILiveDevice liveDevice, List<IManagedDeviceInternal> removedNonPersistentDevices, List<IManagedDeviceInternal> changedNonPersistentDevices,
			List<IManagedDeviceInternal> removedDevices, List<IManagedDeviceInternal> changedDevices)
		{
			var identifiable = liveDevice as IIdentifiable<TIdentifier>;

			if (identifiable == null)
			{
				return false;
			}

			INonPersistentManagedDevice managedDevice;

			if (m_deviceMap.TryGetValue(identifiable.Identifier, out managedDevice))
			{
				// disconnect the system device from the live device
				liveDevice.RemoveSystemDevice();
				((ManagedDevice)managedDevice).LiveDevice = null;
				m_liveDevices.Remove(liveDevice);

				if (managedDevice.SystemDevice == null)
				{
					// remove the managed device from and system device maps
					m_managedDevices.Remove(managedDevice);
					m_deviceMap.Remove(identifiable.Identifier);
					removedNonPersistentDevices.Add(managedDevice);
				}
				else
				{
					changedNonPersistentDevices.Add(managedDevice);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the identifier entry for a non-empty value on an accepted type. The owner must
		/// implement IBusInterface, or the cast throws.
		/// </summary>
		public bool HandleRemovedAttribute(IAttributeAccessorBase accessor)
		{
			var attributeAccessor = accessor as IAttributeAccessor<TIdentifier>;
            
            if (attributeAccessor == null || IsEmptyIdentifier(attributeAccessor.Value) || !ValidateSystemDeviceType(((IBusInterface)accessor.Owner).Device.Type))
			{
				return false;
			}

			return m_deviceMap.Remove(attributeAccessor.Value);
		}

		/// <summary>
		/// Handles an identifier attribute change in the same three cases as the generic manager,
		/// reporting through the non-persistent lists. Here a live device split off from its old
		/// managed device also has its endpoints disconnected, when it is an ILiveInterface, and
		/// its bus interfaces reset.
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
			INonPersistentManagedDevice newManagedDevice = null;

			// An empty value skips the lookup, so the change is treated as having no new owner.
			if (!IsEmptyIdentifier(attributeAccessor.Value))
			{
				m_deviceMap.TryGetValue(attributeAccessor.Value, out newManagedDevice);
			}

			if (oldManagedDevice != null)
			{
				if (newManagedDevice == null)
				{
					// Captured before the managed device's live device is cleared, so that it can
					// be given a new managed device below.
					var oldLiveDevice = oldManagedDevice.LiveDevice as IIdentifiable<TIdentifier>;
					oldManagedDevice.LiveDevice = null;
					changedNonPersistentDevices.Add(oldManagedDevice);

					if (!IsEmptyIdentifier(attributeAccessor.Value))
					{
						// The lookup found no entry for this value, so this Add cannot collide.
						m_deviceMap.Add(attributeAccessor.Value, oldManagedDevice);
					}

					if (oldLiveDevice != null)
					{
						// Only live devices that also implement ILiveInterface get their endpoints
						// disconnected, while every one has its bus interfaces reset.
						var liveIface = oldLiveDevice as ILiveInterface;
						liveIface?.DisconnectEndpoints();
						oldLiveDevice.ResetBusInterfaces();

						// The live device gets a new managed device carrying the old device type,
						// and the live map and identifier index are repointed to it.
						var newLiveDevice = new NonPersistentManagedDevice(m_devicesManager, (ILiveDevice)oldLiveDevice, oldManagedDevice.DeviceType, m_synchronizationTarget);

						m_managedDevices.Add(newLiveDevice);
						m_managedDevices.Sort();

						m_liveDevices[(ILiveDevice)oldLiveDevice] = newLiveDevice;
						m_deviceMap.Add(oldLiveDevice.Identifier, newLiveDevice);
						oldLiveDevice.RemoveSystemDevice();
						addedNonPersistentDevices.Add(newLiveDevice);
					}
				}
				else
				{
					// The system device leaves the old managed device and moves to the owner of
					// the new value, or to a fresh managed device.
					oldManagedDevice.SystemDevice = null;

					// Without a live device, the old managed device has nothing left and is
					// removed.
					if (oldManagedDevice.LiveDevice == null)
					{
						m_managedDevices.Remove(oldManagedDevice);
						removedNonPersistentDevices.Add(oldManagedDevice);
					}
					else
					{
						oldManagedDevice.LiveDevice.RemoveSystemDevice();
						changedNonPersistentDevices.Add(oldManagedDevice);
						var nonEmptyLiveDevice = oldManagedDevice.LiveDevice as IIdentifiable<TIdentifier>;

						if (nonEmptyLiveDevice != null)
						{
							// Re-keys the old managed device under its live device's identifier.
							m_deviceMap.Add(nonEmptyLiveDevice.Identifier, oldManagedDevice);
						}
					}

					m_systemDevices.Remove(owner);

					// If the owner of the new value has no system device yet, this one joins it;
					// unlike the generic manager, the system device's name is left as it is.
					if (newManagedDevice.SystemDevice == null)
					{
						newManagedDevice.SystemDevice = owner;
						m_systemDevices.Add(owner, newManagedDevice);
						newManagedDevice.LiveDevice.AssignSystemDevice(owner);
						changedNonPersistentDevices.Add(newManagedDevice);
					}
					else
					{
						// Otherwise the system device gets its own managed device instead of
						// displacing the existing pairing.
						var newSystemDevice = new NonPersistentManagedDevice(m_devicesManager, owner, m_synchronizationTarget);

						m_managedDevices.Add(newSystemDevice);
						m_managedDevices.Sort();

						m_systemDevices.Add(owner, newSystemDevice);
						addedNonPersistentDevices.Add(newSystemDevice);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// True only when TrySetIdentifier wrote the live identifier onto the system device, so a
		/// true result has already changed the system device.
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
		/// identifier is empty. A failed read counts by whatever value the subclass leaves in the
		/// out parameter.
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
		/// Returns null when the system device is not in the current non-persistent system map.
		/// </summary>
		INonPersistentManagedDevice FindManagedDeviceForSystemDevice(ISystemDevice systemDevice)
		{
			INonPersistentManagedDevice managedDevice;
			m_systemDevices.TryGetValue(systemDevice, out managedDevice);

			return managedDevice;
		}
	}
}
