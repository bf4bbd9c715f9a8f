namespace Torverex.Modbus
{
	using System;
	using System.Collections.Generic;
	using Torverex.Modbus.Annotations;

	/// <summary>
	/// Maps bus ids to bus groups and tracks each serial device so that a change of its bus moves
	/// it between groups.
	/// </summary>
	internal sealed class SerialBusGroups : IDisposable
	{
		private readonly object syncRoot = new object();

		/// <summary>
		/// Serial bus groups by the ids of their serial buses
		/// </summary>
		private readonly Dictionary<Guid, SerialBusGroup> groups;

		/// <summary>
		/// Lookup of modbus serial bus group member devices
		/// </summary>
		private readonly Dictionary<Guid, SerialBusModbusDevice> devices;

		public SerialBusGroups()
		{
			groups = new Dictionary<Guid, SerialBusGroup>();
			devices = new Dictionary<Guid, SerialBusModbusDevice>();
		}

		public void Dispose()
		{
			lock (syncRoot)
			{
				foreach (KeyValuePair<Guid, SerialBusGroup> kvp in groups)
				{
					kvp.Value.Dispose();
				}

				foreach (KeyValuePair<Guid, SerialBusModbusDevice> kvp in devices)
				{
					kvp.Value.SerialBusIdChanged -= OnSerialBusIdChanged;
					kvp.Value.SerialBusGroup = null;
				}

				devices.Clear();
				groups.Clear();
			}
		}

		public void AddDevice([NotNull] SerialBusModbusDevice smsl)
		{
			lock (syncRoot)
			{
				// Re-adding the same id first drops the handler on the earlier instance, so events
				// are not handled twice.
				if (devices.TryGetValue(smsl.Id, out SerialBusModbusDevice k))
				{
					k.SerialBusIdChanged -= OnSerialBusIdChanged;
					DetachFromGroup(k.Id, k.SerialBusId);
				}

				devices[smsl.Id] = smsl;
			}

			// AttachToGroup runs outside this lock because it takes the lock itself.
			AttachToGroup(smsl);

			smsl.SerialBusIdChanged += OnSerialBusIdChanged;
		}

		public void RemoveDevice(Guid devId, Guid busId)
		{
			if (devId == Guid.Empty)
			{
				return;
			}

			SerialBusModbusDevice device = null;

			lock (syncRoot)
			{
				if (!devices.TryGetValue(devId, out device))
				{
					return;
				}
			}

			device.SerialBusIdChanged -= OnSerialBusIdChanged;

			DetachFromGroup(devId, busId);

			lock (syncRoot)
			{
				devices.Remove(device.Id);
			}
		}

		private void AttachToGroup(SerialBusModbusDevice device)
		{
			// A device with an empty bus id belongs to no group until its bus id is set.
			if (device.SerialBusId != Guid.Empty)
			{
				lock (syncRoot)
				{
					if (groups.TryGetValue(device.SerialBusId, out SerialBusGroup result))
					{
						if (!result.ContainsDevice(device.Id))
						{
							result.AddDevice(device);
						}
					}
					else
					{
						// A group is created the first time a device arrives for its bus, which
						// also starts that bus's polling thread.
						result = new SerialBusGroup(device.SerialBusId);
						groups.Add(device.SerialBusId, result);
						result.AddDevice(device);
					}
				}
			}
		}

		private void DetachFromGroup(Guid devId, Guid busId)
		{
			lock (syncRoot)
			{
				if (!devices.TryGetValue(devId, out SerialBusModbusDevice device))
				{
					return;
				}

				if (groups.TryGetValue(busId, out SerialBusGroup result))
				{
					result.RemoveDevice(device);

					// A group is disposed when its last device leaves, so no thread is left
					// polling an empty bus.
					if (result.GetDeviceCount() == 0)
					{
						groups.Remove(result.BusId);
						result.Dispose();
					}
				}
			}
		}

		private void OnSerialBusIdChanged(Object sender, ValueChangedEventArgs<Guid> e)
		{
			if (sender is SerialBusModbusDevice device)
			{
				// A device moves between groups by leaving the group for the old bus id and
				// joining the group for the new one.
				if (e.OldValue != Guid.Empty)
				{
					DetachFromGroup(device.Id, e.OldValue);
				}

				if (e.NewValue != Guid.Empty)
				{
					AttachToGroup(device);
				}
			}
		}
	}
}
