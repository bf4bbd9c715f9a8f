/*
 * Keeps the registered Modbus devices in a dictionary keyed by Id for lookup, and in a list that
 * backs the read-only Devices view, so both must always be changed together. Every read and change
 * takes the same lock, and the added and removed events are raised inside it, before a removed
 * device is disposed. Serial devices are also grouped by serial bus through the SerialBusGroups
 * instance. A serial device joins its group on add, leaves it on delete, and the groups are
 * disposed with this collection.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Modbus.Devices
{
	internal class ModbusDevices : IModbusDevices
    {
        /// <summary>
        /// Holds the concrete type, so deletion can reach Dispose and the serial bus id.
        /// </summary>
        private readonly Dictionary<Guid, ModbusDevice> _deviceDict;
        private readonly List<IModbusDevice> _deviceList;
        private readonly SerialBusGroups _serialBusGroups;

        private readonly object _accessLock = new object();

        public ModbusDevices()
        {
            _deviceDict = new Dictionary<Guid, ModbusDevice>();
            _deviceList = new List<IModbusDevice>();
            _serialBusGroups = new SerialBusGroups();

            // Devices is a live read-only wrapper over _deviceList: later adds and deletes show
            // through it, in insertion order.
            Devices = _deviceList.AsReadOnly();
        }

        #region IDisposable Members

        public void Dispose()
        {
            lock (_accessLock)
            {
                for (int i = 0; i < _deviceList.Count; i++)
                {
                    var device = (IInternalModbusDevice)_deviceList[i];
                    // Each device is announced as removed before it is disposed, so handlers still
                    // see a live object; the lock is reentrant, so a handler on this thread can
                    // read the collection without deadlock.
                    ModbusDeviceRemoved?.Invoke(this, new ModbusDeviceEventArgs(device));

                    device.Dispose();
                }

                _serialBusGroups.Dispose();
                _deviceList.Clear();
                _deviceDict.Clear();
            }
        }

        #endregion

        public IReadOnlyList<IModbusDevice> Devices { get; }

        public event EventHandler<ModbusDeviceEventArgs> ModbusDeviceAdded;
        public event EventHandler<ModbusDeviceEventArgs> ModbusDeviceRemoved;

        public IModbusDevice GetDeviceById(Guid id)
        {
            lock (_accessLock)
            {
                if (_deviceDict.TryGetValue(id, out var device))
                {
                    return device;
                }
            }

            // An unknown id gives null rather than throwing.
            return null;
        }

        public bool AddModbusDevice(IModbusDevice device)
        {
            if (device == null)
            {
                return false;
            }

            lock (_accessLock)
            {
                // A duplicate Id is refused and leaves both collections unchanged.
                if (_deviceDict.ContainsKey(device.Id))
                {
                    return false;
                }

                if (device is ModbusDevice internalDevice)
                {
                    _deviceDict.Add(device.Id, internalDevice);
                    _deviceList.Add(device);

                    if (internalDevice is SerialModbusDevice serialModbusDevice)
                    {
                        _serialBusGroups.AddSerialModbusDevice(serialModbusDevice);
                    }

                    ModbusDeviceAdded?.Invoke(this, new ModbusDeviceEventArgs(device));

                    return true;
                }
            }

            return true;
        }

        public bool DeleteModbusDevice(Guid id)
        {
            lock (_accessLock)
            {
                if (_deviceDict.TryGetValue(id, out var device))
                {
                    // The event fires and the device is disposed before the entries are taken out,
                    // all within one lock.
                    ModbusDeviceRemoved?.Invoke(this, new ModbusDeviceEventArgs(device));

                    if (device is SerialModbusDevice serialModbusDevice)
                    {
                        _serialBusGroups.RemoveSerialModbusDevice(serialModbusDevice.Id, serialModbusDevice.SerialBusId);
                    }

                    device.Dispose();
                }
                else
                {
                    return false;
                }

                // The list is searched linearly by Id, and true only comes back once the entry is
                // removed from both the dictionary and the list.
                if (_deviceDict.Remove(id))
                {
                    for (int i = 0; i < _deviceList.Count; i++)
                    {
                        var dev = _deviceList[i];
                        if (dev != null && dev.Id == id)
                        {
                            _deviceList.RemoveAt(i);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs under the lock, so adding or removing devices at the same time waits until the
        /// enumeration is done.
        /// </summary>
        public void SetAllDevicesIsActive(bool isActive)
        {
            lock (_accessLock)
            {
                foreach (var device in Devices)
                {
                    device.IsActive = isActive;
                }
            }
        }
    }
}
