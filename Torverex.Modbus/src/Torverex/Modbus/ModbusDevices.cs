using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Registry of all devices, keyed by id and kept in insertion order. Serial bus devices are
	/// also handed to the bus groups, which poll them.
	/// </summary>
	internal sealed class ModbusDevices : IModbusDevices
	{
		private readonly Dictionary<Guid, ModbusDeviceBase> devicesById;

		private readonly List<IModbusDevice> devices;

		/// <summary>
		/// The object used to lock to ensure thread safety.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly SerialBusGroups serialBusGroups;

		/// <summary>
		/// The connections of the TCP devices, by device id; each also polls its device.
		/// </summary>
		private readonly Dictionary<Guid, ModbusTcpConnection> tcpConnections;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly IReadOnlyList<IModbusDevice> readOnlyDevices;

		/// <summary>
		/// Initializes a new instance of the <see cref="ModbusDevices" /> class.
		/// </summary>
		public ModbusDevices()
		{
			devicesById = new Dictionary<Guid, ModbusDeviceBase>();
			devices = new List<IModbusDevice>();
			serialBusGroups = new SerialBusGroups();
			tcpConnections = new Dictionary<Guid, ModbusTcpConnection>();
			readOnlyDevices = devices.AsReadOnly();
		}

		/// <summary>
		/// Releases all resources used by this <see cref="ModbusDevices" /> class.
		/// </summary>
		public void Dispose()
		{
			lock (syncRoot)
			{
				// Each device's removal is announced before it is disposed, so handlers still see
				// a live device.
				for (Int32 i = 0; i < devices.Count; i++)
				{
					ModbusDeviceBase device = (ModbusDeviceBase)devices[i];
					ModbusDeviceRemoved?.Invoke(this, new ModbusDeviceEventArgs(device));

					device.Dispose();
				}
				// Bus groups are disposed before the lists are cleared, which stops their polling
				// threads first.
				serialBusGroups.Dispose();
				foreach (ModbusTcpConnection connection in tcpConnections.Values)
				{
					connection.Dispose();
				}
				tcpConnections.Clear();
				devices.Clear();
				devicesById.Clear();
			}
		}

		public IReadOnlyList<IModbusDevice> Devices => readOnlyDevices;

		public event EventHandler<ModbusDeviceEventArgs> ModbusDeviceAdded;

		public event EventHandler<ModbusDeviceEventArgs> ModbusDeviceRemoved;

		/// <summary>
		/// Return the modbus device which has the specified ID
		/// </summary>
		public IModbusDevice GetDeviceById(Guid id)
		{
			lock (syncRoot)
			{
				if (devicesById.TryGetValue(id, out ModbusDeviceBase result))
				{
					return result;
				}
			}

			return null;
		}

		public Boolean AddModbusDevice(IModbusDevice device)
		{
			if (device == null)
			{
				return false;
			}

			lock (syncRoot)
			{
				if (devicesById.ContainsKey(device.Id))
				{
					return false;
				}

				// Only devices deriving from ModbusDeviceBase are stored. Any other implementation is not
				// added, yet the call still returns true.
				if (device is ModbusDeviceBase id)
				{
					devicesById.Add(device.Id, id);
					devices.Add(device);

					// A serial bus device joins the group of its bus; a TCP device gets a
					// connection of its own, which polls it.
					if (id is SerialBusModbusDevice sid)
					{
						serialBusGroups.AddDevice(sid);
					}
					else if (id is ModbusTcpDevice tid)
					{
						tcpConnections.Add(tid.Id, new ModbusTcpConnection(tid));
					}

					ModbusDeviceAdded?.Invoke(this, new ModbusDeviceEventArgs(device));
					return true;
				}
			}

			return true;
		}
		
		public Boolean DeleteModbusDevice(Guid id)
		{
			lock (syncRoot)
			{
				if (devicesById.TryGetValue(id, out ModbusDeviceBase device))
				{
					// The removal event is raised before the device leaves the bus group and is
					// disposed.
					ModbusDeviceRemoved?.Invoke(this, new ModbusDeviceEventArgs(device));

					if (device is SerialBusModbusDevice serialDevice)
					{
						serialBusGroups.RemoveDevice(serialDevice.Id, serialDevice.SerialBusId);
					}
					else if (tcpConnections.Remove(device.Id, out ModbusTcpConnection connection))
					{
						connection.Dispose();
					}

					device.Dispose();
				}
				else
					return false;

				// The list is scanned linearly, so removal costs O(n) in the number of devices.
				if (devicesById.Remove(id))
				{
					for (Int32 i = 0; i < devices.Count; i++)
					{
						IModbusDevice mDev = devices[i];
						if (mDev != null && mDev.Id == id)
						{
							devices.RemoveAt(i);
							return true;
						}
					}
				}
			}

			return false;
		}

		public void SetDevicesActive(Boolean isActive)
		{
			// This iterates the read-only view while holding the lock.
			lock (syncRoot)
			{
				foreach (IModbusDevice mDevice in Devices)
				{
					mDevice.IsActive = isActive;
				}
			}
		}
	}
}
