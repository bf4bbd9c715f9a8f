/*
 * Keeps one line engine's list of configured DALI devices and links each one to the real device at
 * the same protocol and short address. When no real device exists, it creates an offline one for
 * that address. Adding a config replaces any config already at that address. Adding and removing
 * both keep the real device's HasConfig and DeviceId flags in step, and each raises a
 * config-changed event on the line engine. Each added config reports property changes back to this
 * object, which copies changed AppData values onto the matching real device.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine {
    /// <summary>
    /// Receives property callbacks from each config it holds, because Add sets itself as that
    /// config's PropertyObserver.
    /// </summary>
    internal class DaliConfigDevices : IDaliPropertyObserver, IDisposable {
        /// <summary>
        /// Set on the first Dispose call, so any later call returns at once.
        /// </summary>
        private bool _isDisposed;

        internal DaliConfigDevices(DaliLineEngine lineEngine) {
            LineEngine = lineEngine;
            Configs = new List<DaliConfigDevice>();
        }

        /// <summary>
        /// Only empties the list; unlike Clear, it raises no events and does not dispose the
        /// configs.
        /// </summary>
        public void Dispose() {
            if (_isDisposed) {
                return;
            }

            _isDisposed = true;
            Configs.Clear();
        }

        public List<DaliConfigDevice> Configs { get; }
        public DaliLineEngine LineEngine { get; }

        public void Add(DaliConfigDevice device) {
            if (device == null) {
                return;
            }

            // Short addresses 0 to 63 are accepted; anything higher is dropped without an event.
            if (device.ShortAddress >= 64) {
                return;
            }

            // An older config at the same address is removed first with instance 255. This raises
            // ConfigRemoved and detaches the real device, which may also be deleted if it is
            // offline.
            if (GetByShortAddress(device.ProtocolType, device.ShortAddress) != null) {
                RemoveByShortAddress(device.ProtocolType, device.ShortAddress, 255);
            }

            // The lookup runs after the removal above, so a real device deleted there is recreated
            // below as a placeholder.
            var realDevice = LineEngine.Devices.GetByShortAddress(device.ProtocolType, device.ShortAddress);
            DaliRealDevice realDeviceTemp = null;
            // The placeholder is created in the Offline state. A protocol type not listed here
            // leaves realDevice null, so the config is stored without a real device.
            if (realDevice == null) {
                switch (device.ProtocolType) {
                    case DaliProtocolType.DaliStandard:
                        realDeviceTemp = new DaliRealBallast(device.ShortAddress, 0, LineEngine.Id, DaliDeviceState.Offline, false, false, device.DeviceType);
                        break;
                    case DaliProtocolType.SyrovioInput:
                        realDeviceTemp = new DaliRealOsmInput(device.ShortAddress, 0, LineEngine.Id, DaliDeviceState.Offline, false, false, device.DeviceType);
                        break;
                    case DaliProtocolType.DaliInput:
                        // A DaliInput config that is not a DaliConfigStdInput gets no placeholder.
                        // A standard input passes its instance type bytes to the real device.
                        if ((device as DaliConfigStdInput) is DaliConfigStdInput deviceAsStdInpDeviceConfig)
                            realDeviceTemp = new DaliRealStdInput(device.ShortAddress, 0, LineEngine.Id, DaliDeviceState.Offline, false, false, device.DeviceType, deviceAsStdInpDeviceConfig.Instances.GetTypesBytes());
                        break;
                }

                if (realDeviceTemp != null) {
                    realDevice = realDeviceTemp;
                    LineEngine.Devices.Add(realDevice);
                }
            }

            // Registers this object so that later property changes on the config reach
            // OnPropertyValueChanged.
            device.PropertyObserver = this;
            Configs.Add(device);
            realDevice?.InitializeDevicePropertiesFromDeviceConfig(device);
            // The collision flag comes from the linked real device, and is false when there is
            // none.
            LineEngine?.FireDevicesConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigInserted, LineEngine.Id, device.DeviceId, LineEngine.LineNo, device.ProtocolType, device.ShortAddress, device.DeviceType, realDevice != null && realDevice.IsCollisionDetected, 255));
        }

        /// <summary>
        /// Matches by reference, not by address, and removes only the first match. A device not in
        /// the list is ignored and raises no event.
        /// </summary>
        public void Remove(DaliConfigDevice device) {
            if (device == null) {
                return;
            }

            for (var idx = 0; idx < Configs.Count; idx++) {
                if (Configs[idx] != device) {
                    continue;
                }

                device.PropertyObserver = null;
                // The event is raised while the config is still in the list and not yet disposed.
                LineEngine?.FireDevicesConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigRemoved, LineEngine.Id, device.DeviceId, LineEngine.LineNo, device.ProtocolType, device.ShortAddress, device.DeviceType, false, 255));
                DisableConfigFromDevice(device.ProtocolType, device.ShortAddress);
                device.Dispose();
                Configs.RemoveAt(idx);

                return;
            }
        }

        /// <summary>
        /// Walks the list without removing anything and empties it once at the end, so indices stay
        /// valid. Null entries are skipped but still dropped by the final Clear.
        /// </summary>
        public void Clear() {
            for (var idx = 0; idx < Configs.Count; idx++) {
                var config = Configs[idx];
                if (config == null) {
                    continue;
                }

                config.PropertyObserver = null;
                LineEngine?.FireDevicesConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigRemoved, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false, 255));
                DisableConfigFromDevice(config.ProtocolType, config.ShortAddress);
                config.Dispose();
            }

            Configs.Clear();
        }

        /// <summary>
        /// Clears only the HasConfig flag; the real device keeps its DeviceId and stays in the
        /// engine.
        /// </summary>
        public void DisableConfigFromDevice(DaliProtocolType protocolType, byte shortAddress) {
            var realDevice = LineEngine.Devices.GetByShortAddress(protocolType, shortAddress);
            if (realDevice != null) {
                realDevice.HasConfig = false;
            }
        }

        /// <summary>
        /// Removes at most one config, and only one whose DeviceId is Guid.Empty. The real device
        /// is left untouched.
        /// </summary>
        public void RemoveByShortAddressWithoutDeviceId(DaliProtocolType protocolType, byte shortAddress) {
            for (var idx = Configs.Count - 1; idx >= 0; idx--) {
                var config = Configs[idx];
                if (config == null) {
                    continue;
                }

                if (config.ProtocolType != protocolType || config.ShortAddress != shortAddress || config.DeviceId != Guid.Empty) {
                    continue;
                }

                LineEngine?.FireDevicesConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigRemoved, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false, 255));
                config.Dispose();
                Configs.RemoveAt(idx);

                return;
            }
        }

        /// <summary>
        /// Scans from the end so RemoveAt does not shift entries that have not been visited yet.
        /// </summary>
        public void RemoveByShortAddress(DaliProtocolType protocolType, byte shortAddress, byte instanceNo) {
            for (var idx = Configs.Count - 1; idx >= 0; idx--) {
                var config = Configs[idx];
                if (config == null) {
                    continue;
                }

                if (config.ProtocolType != protocolType || config.ShortAddress != shortAddress) {
                    continue;
                }

                var realDevice = LineEngine.Devices.GetByShortAddress(config.ProtocolType, config.ShortAddress);

                var deviceId = config.DeviceId;
                var doDeleteConfig = true;
                // For a standard input, only the given instance is deleted, and the event carries
                // the id returned for it. Instance 255 also clears the config's own DeviceId. The
                // config is kept while instances remain; with none left, it is dropped only if its
                // DeviceId is empty. Example: deleting instance 3 of two leaves one, so the config
                // stays in the list.
                if (config is DaliConfigStdInput configInp) {
                    deviceId = configInp.Instances.DeleteInstance(instanceNo);
                    if (instanceNo == 255) {
                        config.DeviceId = Guid.Empty;
                    }
                    doDeleteConfig = true;
                    if (configInp.Instances.GetInstancesCount() > 0) {
                        doDeleteConfig = false;
                    } else {
                        doDeleteConfig = config.DeviceId == Guid.Empty;
                    }
                    // Pushes the updated cleared-instance ids into the config's property list.
                    config.UpdateConfigPropertiesByPropList(configInp.CurrentDimmingCurve, new List<DaliKeyValuePair> { new DaliKeyValuePair(DaliDevicePropertyIds.PropIdInpClearInstanceIds, configInp.Instances.GetClearInstanceIdsAsUint()) });
                }

                LineEngine?.FireDevicesConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigRemoved, LineEngine.Id, deviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, realDevice != null && realDevice.IsCollisionDetected, 255));
                // Configs other than standard inputs are always deleted.
                if (doDeleteConfig) {
                    config.Dispose();
                    Configs.RemoveAt(idx);
                }

                // Without a real device, the scan stops here, so later matches at the same address
                // are not visited.
                if (realDevice == null) {
                    return;
                }

                // The real device is detached even when a standard input config is kept.
                realDevice.HasConfig = false;
                realDevice.DeviceId = Guid.Empty;
                // An offline real device is removed from the engine only when the static flag is
                // set.
                if (DaliLineEngine.DoDeleteRealDeviceOnAssignedConfigDeviceIsDeleted && !realDevice.IsOnline) {
                    LineEngine.Devices.Remove(realDevice, false);
                }
            }
        }

        /// <summary>
        /// Scans from the end, so the most recently added match wins; returns null when none
        /// matches.
        /// </summary>
        public DaliConfigDevice GetByShortAddress(DaliProtocolType protocolType, byte shortAddress) {
            for (var idx = Configs.Count - 1; idx >= 0; idx--) {
                var config = Configs[idx];
                if (config == null) {
                    continue;
                }

                if (config.ProtocolType == protocolType && config.ShortAddress == shortAddress) {
                    return config;
                }
            }

            return null;
        }

        /// <summary>
        /// Reacts only to AppData events and only when both a real device and a config exist at
        /// that address. It then copies the config's property onto the real device's property with
        /// the same id.
        /// </summary>
        public void OnPropertyValueChanged(DaliDevicePropertyEventArgs e) {
            if (e == null || e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.AppData) {
                return;
            }

            var realDevice = LineEngine.Devices.GetByShortAddress(e.ProtocolType, e.ShortAddress);
            if (realDevice == null) {
                return;
            }

            var config = GetByShortAddress(e.ProtocolType, e.ShortAddress);
            if (config == null) {
                return;
            }

            var realProp = realDevice.Properties.GetPropById(e.PropertyId);
            var configProp = config.Properties.GetPropById(e.PropertyId);

            realDevice.UpdateDevicePropertyFromDeviceConfigProperty(realProp, configProp);
        }

        /// <summary>
        /// State changes and collision changes need no action here; these empty members satisfy the
        /// observer interface.
        /// </summary>
        public void OnDeviceStateChanged(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState deviceState, bool isCollisionDetected, bool hasConfig, Guid deviceId, DaliDeviceType deviceType) { }

        public void OnDeviceCollisionDetectedChanged(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool isCollisionDetected) { }

        /// <summary>
        /// Only the first config with this id is checked. If its protocol differs and the filter is
        /// not All, the method returns null without searching further. Example: with the id found
        /// on a DaliStandard config and DaliInput requested, the result is null.
        /// </summary>
        public DaliConfigDevice GetByDeviceId(Guid deviceId, DaliProtocolType protocolType) {
            for (var idx = 0; idx < Configs.Count; idx++) {
                var config = Configs[idx];
                if (config == null || config.DeviceId != deviceId) {
                    continue;
                }

                return protocolType != DaliProtocolType.All && protocolType != config.ProtocolType ? null : config;
            }

            return null;
        }
    }
}
