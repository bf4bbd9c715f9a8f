/*
 * Keeps a registry of serial devices by Id and one SerialBusGroup per non-empty SerialBusId, so
 * that devices sharing a bus are served by a single worker thread. It subscribes to each device's
 * SerialBusIdChanged event, so changing a device's bus moves it between groups. Groups are created
 * when their first device is assigned, and removed and disposed when their last member leaves.
 */
namespace Torverex.Modbus.Devices {
    using System;
    using System.Collections.Generic;
    using Annotations;

    internal class SerialBusGroups : IDisposable {
        /// <summary>
        /// One group per non-empty SerialBusId. A group is created on first use, and removed and
        /// disposed when it becomes empty.
        /// </summary>
        private readonly Dictionary<Guid, SerialBusGroup> _serialDeviceGroupDict;
        /// <summary>
        /// Every registered device by Id, including devices with an empty SerialBusId that belong
        /// to no group.
        /// </summary>
        private readonly Dictionary<Guid, SerialModbusDevice> _serialModbusDeviceDict;
        private readonly object _accessLock = new object();

        public SerialBusGroups() {
            _serialDeviceGroupDict = new Dictionary<Guid, SerialBusGroup>();
            _serialModbusDeviceDict = new Dictionary<Guid, SerialModbusDevice>();
        }

        public void Dispose() {
            lock (_accessLock) {
                // Disposing each group joins its worker thread while this lock is held.
                foreach (var mdg in _serialDeviceGroupDict) {
                    mdg.Value.Dispose();
                }

                foreach (var pair in _serialModbusDeviceDict) {
                    pair.Value.SerialBusIdChanged -= HandleModbusDeviceSerialBusIdChanged;
                    pair.Value.SerialBusGroup = null;
                }
                _serialModbusDeviceDict.Clear();
                _serialDeviceGroupDict.Clear();
            }
        }

        public void AddSerialModbusDevice([NotNull()] SerialModbusDevice modbusDevice) {
            lock (_accessLock) {
                // An older instance with the same Id is detached and unassigned before the entry
                // is overwritten. UnassignSerialGroup looks the device up in this dictionary, so
                // after the overwrite it would remove the new instance instead. C# locks are
                // reentrant, so the nested lock in UnassignSerialGroup does not block.
                if (_serialModbusDeviceDict.TryGetValue(modbusDevice.Id, out SerialModbusDevice mbDevice)) {
                    mbDevice.SerialBusIdChanged -= HandleModbusDeviceSerialBusIdChanged;
                    UnassignSerialGroup(mbDevice.Id, mbDevice.SerialBusId);
                }
                _serialModbusDeviceDict[modbusDevice.Id] = modbusDevice;
            }

            // Runs outside the lock; AssignSerialGroup takes the lock itself.
            AssignSerialGroup(modbusDevice);

            modbusDevice.SerialBusIdChanged += HandleModbusDeviceSerialBusIdChanged;
        }

        /// <summary>
        /// The group is chosen by the serialBusId argument, not read from the device. It must match
        /// the device's current bus for the device to leave its group. An empty device id returns
        /// at once.
        /// </summary>
        public void RemoveSerialModbusDevice(Guid modbusDeviceId, Guid serialBusId) {
            if (modbusDeviceId == Guid.Empty) return;

            SerialModbusDevice mbDevice = null;
            lock (_accessLock) {
                if (!_serialModbusDeviceDict.TryGetValue(modbusDeviceId, out mbDevice)) {
                    return;
                };
            }

            mbDevice.SerialBusIdChanged -= HandleModbusDeviceSerialBusIdChanged;

            // Unassign before removing the entry, because UnassignSerialGroup returns early for
            // ids that are no longer registered.
            UnassignSerialGroup(modbusDeviceId, serialBusId);

            lock (_accessLock) {
                _serialModbusDeviceDict.Remove(mbDevice.Id);
            }

        }

        private void AssignSerialGroup(SerialModbusDevice modbusDevice) {
            // Devices with an empty bus id stay registered but ungrouped.
            if (modbusDevice.SerialBusId == Guid.Empty) {
                return;
            }

            lock (_accessLock) {
                if (_serialDeviceGroupDict.TryGetValue(modbusDevice.SerialBusId, out SerialBusGroup busGroup)) {
                    // Found
                    if (!busGroup.IsInGroup(modbusDevice.Id)) {
                        busGroup.AddDevice(modbusDevice);
                    }
                }
                else {
                    // Not Found
                    busGroup = new SerialBusGroup(modbusDevice.SerialBusId);
                    // The new group's worker thread is already running from its constructor when
                    // the device is added.
                    _serialDeviceGroupDict.Add(modbusDevice.SerialBusId, busGroup);
                    busGroup.AddDevice(modbusDevice);
                }
            }
        }

        private void UnassignSerialGroup(Guid modbusDeviceId, Guid serialBusId) {
            lock (_accessLock) {
                if (!_serialModbusDeviceDict.TryGetValue(modbusDeviceId, out SerialModbusDevice mbDevice)) {
                    return;
                };

                if (!_serialDeviceGroupDict.TryGetValue(serialBusId, out SerialBusGroup busGroup)) {
                    // Not assigned to a bus yet, we can safely discard this
                    return;
                }

                // When the last member leaves, the group is removed and disposed, which stops and
                // joins its worker while this lock is held.
                busGroup.RemoveDevice(mbDevice);
                if (busGroup.GetGroupMemberCount() != 0) return;
                _serialDeviceGroupDict.Remove(busGroup.SerialBusId);
                busGroup.Dispose();
            }
        }

        /// <summary>
        /// The setter stores the new id before raising the event, so AssignSerialGroup reads the
        /// new bus. For example, moving from bus A to bus B removes the device from A's group,
        /// disposing that group if it empties, then adds the device to B's group, creating that
        /// group if needed.
        /// </summary>
        private void HandleModbusDeviceSerialBusIdChanged(object sender, ValueChangedEventArgs<Guid> e) {
            if (!(sender is SerialModbusDevice mbDevice)) return;
            if (e.OldValue != Guid.Empty) {
                UnassignSerialGroup(mbDevice.Id, e.OldValue);
            }
            if (e.NewValue != Guid.Empty) {
                AssignSerialGroup(mbDevice);
            }
        }

    }
}
