/*
 * Runs one worker thread per serial bus that serves the bus's devices one at a time. Devices join
 * and leave through AddDevice and RemoveDevice under a shared lock. Each member's
 * AwakeProcessThread event sets a reset event that cuts the worker's timed waits short. The worker
 * picks the device with the oldest pending write, or else the oldest pending read, runs that
 * device's command batch, and waits out each response timeout between commands. The thread starts
 * in the constructor and stops in Dispose, which joins it before the member list is cleared.
 */
namespace Torverex.Modbus.Devices {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    internal class SerialBusGroup : IDisposable {
        /// <summary>
        /// Members keyed by device Id; every read and write of this dictionary takes _accessLock.
        /// </summary>
        private readonly Dictionary<Guid, SerialModbusDevice> _serialBusDevices;
        private readonly object _accessLock = new object();
        /// <summary>
        /// Wake signal for the worker. The worker resets it before each timed wait, and a device
        /// event or StopScheduling sets it to end that wait early.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
        public readonly Guid SerialBusId;
        private Guid _currentDeviceId;
        private SerialModbusDevice _currentModbusDevice;
        /// <summary>
        /// Written by the disposing thread and read by the worker on every loop pass, hence
        /// volatile.
        /// </summary>
        private volatile bool _cancelThread;
        private Thread _thread;
        private bool _isDisposed;

        public SerialBusGroup(Guid serialBusId) {
            _serialBusDevices = new Dictionary<Guid, SerialModbusDevice>();
            SerialBusId = serialBusId;
            _currentDeviceId = Guid.Empty;
            _currentModbusDevice = null;
            // Starts as cancelled; StartScheduling clears it just before launching the worker.
            _cancelThread = true;
            _isDisposed = false;
            // The worker starts before any AddDevice call on this instance, so its initial
            // ReUpdateAllValues pass only covers devices already present when the worker takes the
            // lock.
            StartScheduling();
        }

        public void Dispose() {
            // Only the first call passes true and does the work; later calls pass false and return
            // without touching the stopped thread or the disposed event.
            Dispose(!_isDisposed);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // _isDisposed is set first so the worker loop exits. StopScheduling then joins the
            // worker, and only after that is the list cleared, so the worker's exit cleanup still
            // reaches every member.
            if (disposing) {
                _isDisposed = true;
                StopScheduling();
                lock (_accessLock) {
                    _serialBusDevices.Clear();
                }
                // Disposed after StopScheduling, which resets it once the worker has finished.
                _manualResetEvent.Dispose();
            }
        }

        /// <summary>
        /// A duplicate id keeps the stored entry, but the handler is still subscribed and the
        /// back-reference is still set on the passed object, so each call adds one more
        /// subscription.
        /// </summary>
        public void AddDevice(SerialModbusDevice modbusDevice) {
            if (modbusDevice == null) return;
            lock (_accessLock) {
                if (!_serialBusDevices.ContainsKey(modbusDevice.Id)) {
                    _serialBusDevices.Add(modbusDevice.Id, modbusDevice);
                }
                modbusDevice.AwakeProcessThread += HandleModbusDeviceAwakeProcessThread;
                modbusDevice.SerialBusGroup = this;
            }
        }

        /// <summary>
        /// Unsubscribes once and removes by Id; SerialBusGroups checks the member count afterwards
        /// to dispose a group that became empty.
        /// </summary>
        public void RemoveDevice(SerialModbusDevice modbusDevice) {
            if (modbusDevice == null) return;
            lock (_accessLock) {
                modbusDevice.AwakeProcessThread -= HandleModbusDeviceAwakeProcessThread;
                _serialBusDevices.Remove(modbusDevice.Id);
                modbusDevice.SerialBusGroup = null;
            }
        }

        /// <summary>
        /// Returns null when no member has this id.
        /// </summary>
        public SerialModbusDevice GetDevice(Guid id) {
            lock (_accessLock) {
                return _serialBusDevices.TryGetValue(id, out SerialModbusDevice mbDevice) ? mbDevice : null;
            }
        }

        public bool IsInGroup(Guid modbusDeviceId) {
            lock (_accessLock) {
                return _serialBusDevices.ContainsKey(modbusDeviceId);
            }
        }

        public int GetGroupMemberCount () {
            lock (_accessLock) {
                return _serialBusDevices.Count;
            }
        }

        /// <summary>
        /// Runs on whichever thread raises the device event. Set ends the worker's current wait,
        /// whether that is a response timeout or the one-second idle wait.
        /// </summary>
        private void HandleModbusDeviceAwakeProcessThread(object sender, EventArgs e) {
            _manualResetEvent.Set();
        }

        /// <summary>
        /// Any running worker is stopped and joined first, so only one thread serves this bus.
        /// Exceptions from stopping or starting are swallowed. A new Thread is a foreground thread
        /// by default, so it keeps the process alive until StopScheduling ends it.
        /// </summary>
        private void StartScheduling() {
            try {
                if (_thread != null) {
                    StopScheduling();
                }
                _cancelThread = false;
                _thread = new Thread(ScheduleThread) { Name = "ModbusSerialBusGroupEngine" };
                _thread.Start();
            }
            catch (Exception) {
                // ignored
            }
        }

        /// <summary>
        /// Before the loop, each member gets ReUpdateAllValues(true, false) once, under the lock.
        /// </summary>
        private void ScheduleThread() {
            if (!_cancelThread && !_isDisposed) {
                lock (_accessLock) {
                    foreach (KeyValuePair<Guid, SerialModbusDevice> pair in _serialBusDevices) {
                        pair.Value.ReUpdateAllValues(true, false);
                    }
                }
            }
            while (!_cancelThread && !_isDisposed) {
                try {
                    // A null current device means the previous batch has ended, so the most urgent
                    // device is chosen again on every pass.
                    if (_currentModbusDevice == null) {
                        // Get New Task
                        _currentModbusDevice = GetMostUrgentUpdateDevice();
                    }

                    if (_currentModbusDevice != null) {
                        // A device whose command selection fails is cleared, and the worker
                        // rechecks after one second unless a device wakes it first.
                        if (_currentModbusDevice.SelectNextCommand()) {
                            bool cont;
                            do {
                                // Each command reports a response timeout in milliseconds. A
                                // positive one makes the worker wait that long, or until a device
                                // signals, before running the next command.
                                bool result = _currentModbusDevice.ExecuteCurrentCommand(out int responseTimeout);
                                if (result && (responseTimeout > 0) && !_isDisposed) {
                                    // The event is reset first so that a signal set before this
                                    // command cannot end the wait at once.
                                    _manualResetEvent.Reset();
                                    _manualResetEvent.WaitOne(responseTimeout);
                                }
                                // The batch ends when a command returns false or when cancellation
                                // is requested.
                                cont = result && !_cancelThread;
                            } while (cont);

                            // Cleared after the batch so that the next pass chooses by age again
                            // instead of continuing with this device.
                            _currentModbusDevice = null;
                        }
                        else {
                            _currentModbusDevice = null;
                            if (!_cancelThread && !_isDisposed) {
                                _manualResetEvent.Reset();
                                _manualResetEvent.WaitOne(1000);
                            }
                        }
                    }
                    else {
                        if (!_isDisposed) {
                            _manualResetEvent.Reset();
                            _manualResetEvent.WaitOne(1000);
                        }
                    }
                }
                catch (Exception) {
                    // Any exception drops the current device and pauses one second before the next
                    // choice, so a device that keeps throwing does not spin the loop.
                    _currentModbusDevice = null;
                    if (!_cancelThread && !_isDisposed) {
                        _manualResetEvent.Reset();
                        _manualResetEvent.WaitOne(1000);
                    }
                }
            }
            // Exit cleanup runs before StopScheduling's Join returns, so Dispose clears the member
            // list only after each member has received ScheduleCleanup.
            lock (_accessLock) {
                foreach (KeyValuePair<Guid, SerialModbusDevice> pair in _serialBusDevices) {
                    pair.Value.ScheduleCleanup();
                }
            }
        }

        /// <summary>
        /// Must not be called while holding _accessLock. The worker takes that lock for its exit
        /// cleanup, so Join would never return.
        /// </summary>
        private void StopScheduling() {
            try {
                try {
                    if (_thread != null) {
                        _cancelThread = true;
                        // Wakes the worker from any wait, then waits for it to finish its cleanup.
                        _manualResetEvent.Set();
                        _thread.Join();
                    }
                }
                catch (Exception) {
                    _thread?.Abort();
                }
            }
            finally {
                // The finally block leaves the event unsignalled and the thread reference null
                // whether or not joining succeeded, so a later StartScheduling begins without a
                // leftover signal.
                _manualResetEvent.Reset();
                _thread = null;
            }
        }

        /// <summary>
        /// Pending writes win over reads regardless of age. For example, A with its oldest read at
        /// tick 300 and B with a pending write at tick 900 yields B. Within a pass the lowest tick
        /// wins, and the strict comparison keeps the first device met on a tie. Inactive devices
        /// and those failing CanDoValueProcessing are skipped; null means nothing is pending.
        /// </summary>
        private SerialModbusDevice GetMostUrgentUpdateDevice() {
            long minTicks = long.MaxValue;
            SerialModbusDevice mostUrgentMbDevice = null;

            lock (_accessLock) {
                foreach (SerialModbusDevice mbDevice in _serialBusDevices.Values) {
                    if ((!mbDevice.IsActive) || (!mbDevice.CanDoValueProcessing())) continue;
                    if (mbDevice.GetOldestWriteValueTimeTicks(out long ticks)) {
                        if (ticks >= minTicks) continue;
                        minTicks = ticks;
                        mostUrgentMbDevice = mbDevice;
                    }
                }
            }

            if (mostUrgentMbDevice != null) {
                // Found, should return ASAP for processing
                return mostUrgentMbDevice;
            }

            // Reached only when no write was found, so minTicks is still long.MaxValue here and
            // any pending read qualifies.
            lock (_accessLock) {
                foreach (SerialModbusDevice mbDevice in _serialBusDevices.Values) {
                    if ((!mbDevice.IsActive) || (!mbDevice.CanDoValueProcessing())) continue;
                    if (mbDevice.GetOldestReadValueTimeTicks(out long ticks)) {
                        if (ticks >= minTicks) continue;
                        minTicks = ticks;
                        mostUrgentMbDevice = mbDevice;
                    }
                }
            }

            return mostUrgentMbDevice;
        }
    }
}
