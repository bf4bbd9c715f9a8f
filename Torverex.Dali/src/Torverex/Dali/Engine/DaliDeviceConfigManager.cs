/*
 * Keeps the list of device configurations for one DALI line engine and keeps the engine's live
 * device objects in step with it. Add stores a config. It first removes any config at the same
 * protocol type and short address, then creates an offline device object on the engine when none
 * exists there. Remove, Clear and the three-argument RemoveDeviceFromMaster take configs out,
 * dispose them and mark the matching device as not found. Add, Remove, Clear and both
 * RemoveDeviceFromMaster overloads raise device events through the line engine. Lookups match on
 * protocol type plus short address, except GetConfigState, which matches on device id.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Manages the device configurations of a DALI line.
    /// </summary>
    internal sealed class DaliDeviceConfigManager : IDaliDeviceConfigManager, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call, so any later call returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// All configs of the line in insertion order. When several entries share a protocol type
        /// and short address, GetDeviceConfig returns the most recently added one.
        /// </summary>
        private readonly List<DaliDeviceConfig> _configs;

        /// <summary>
        /// Owning line engine. It supplies the Id and LineNo put into every event, and the Devices
        /// collection whose device objects this class creates, updates and marks not found.
        /// </summary>
        private readonly DaliLineEngine _lineEngine;

        internal DaliDeviceConfigManager(DaliLineEngine lineEngine)
        {
            _lineEngine = lineEngine;

            _configs = new List<DaliDeviceConfig>();
        }


        /// <summary>
        /// Only empties the list: unlike Clear, it raises no Remove events, disposes no config and
        /// leaves the line's devices untouched.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            Configs.Clear();
        }


        public List<DaliDeviceConfig> Configs => _configs;


        public DaliLineEngine LineEngine => _lineEngine;

        /// <summary>
        /// Registers a config for its short address. A null config, or a short address of 64 or
        /// more (outside the DALI range 0–63), is ignored without error.
        /// </summary>
        public void Add(DaliDeviceConfig deviceConfig)
        {
            if (deviceConfig == null)
            {
                return;
            }

            if (deviceConfig.ShortAddress >= 64)
            {
                return;
            }

            // An existing config at the same protocol type and address goes through the
            // three-argument RemoveDeviceFromMaster with instance number 255. That raises its
            // Remove event and marks the device not found before the new config is stored.
            var deviceConfigToDispose = GetDeviceConfig(deviceConfig.ProtocolType, deviceConfig.ShortAddress);
            if (deviceConfigToDispose != null)
            {
                RemoveDeviceFromMaster(deviceConfig.ProtocolType, deviceConfig.ShortAddress, 255);
            }

            // A device object is created only when the engine has none at this address. It starts
            // in the Offline state, and its concrete class follows the protocol type.
            var line = LineEngine.Devices.GetDaliDevice(deviceConfig.ProtocolType, deviceConfig.ShortAddress);
            if (line == null)
            {
                DaliDeviceBase lineObject = null;
                switch (deviceConfig.ProtocolType)
                {
                    case DaliProtocolType.Default:
                        lineObject = new DefaultDaliDevice(deviceConfig.ShortAddress, 0, LineEngine.Id,
                            DaliDeviceState.Offline, false, false, deviceConfig.DeviceType);
                        break;
                    case DaliProtocolType.DynamicDali:
                        lineObject = new DynamicDaliDevice(deviceConfig.ShortAddress, 0, LineEngine.Id,
                            DaliDeviceState.Offline, false, false, deviceConfig.DeviceType);
                        break;
                    case DaliProtocolType.DaliInput:
                        // A DaliInput config that is not an InputDeviceData yields no device
                        // object. The config is still stored, but line stays null, so no
                        // UpdateDevice call happens and the event reports not found.
                        var inputDeviceConfig = deviceConfig as InputDeviceData;
                        if (inputDeviceConfig != null)
                        {
                            lineObject = new DaliInputDevice(deviceConfig.ShortAddress, 0, LineEngine.Id,
                                DaliDeviceState.Offline, false, false, deviceConfig.DeviceType, inputDeviceConfig.ObjManager.GetInstances());
                        }
                        break;
                }

                if (lineObject != null)
                {
                    line = lineObject;
                    LineEngine.Devices.Add(line);
                }
            }


            // The back reference is set before the config joins the list; Remove and Clear reset
            // it to null.
            deviceConfig.Manager = this;
            Configs.Add(deviceConfig);

            if (line != null)
            {
                // Pushes the config's settings onto the device object, whether that object was
                // just created or already existed.
                line.UpdateDevice(deviceConfig);
            }


            // The event reports the device as found only when a device object exists and its
            // IsFound is set after UpdateDevice.
            LineEngine?.RaiseDeviceEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Add, LineEngine.Id,
                deviceConfig.DeviceId, LineEngine.LineNo, deviceConfig.ProtocolType, deviceConfig.ShortAddress,
                deviceConfig.DeviceType, (line != null) && (line.IsFound), 255));
        }


        /// <summary>
        /// Removes only the list entry equal to deviceConfig under ==. On a match it detaches the
        /// manager, raises Remove with found false, marks the device not found, disposes the config
        /// and drops it. The device object itself stays in the engine.
        /// </summary>
        public void Remove(DaliDeviceConfig deviceConfig)
        {
            if (deviceConfig == null)
            {
                return;
            }

            var count = Configs.Count;

            for (var i = 0; i < count; i++)
            {
                if (Configs[i] == deviceConfig)
                {
                    deviceConfig.Manager = null;
                    LineEngine?.RaiseDeviceEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove,
                        LineEngine.Id, deviceConfig.DeviceId, LineEngine.LineNo, deviceConfig.ProtocolType,
                        deviceConfig.ShortAddress, deviceConfig.DeviceType, false, 255));

                    SetDeviceToOffline(deviceConfig.ProtocolType, deviceConfig.ShortAddress);

                    deviceConfig.Dispose();
                    // Returning right after RemoveAt keeps the loop, bounded by the count read
                    // before it, from running past the shortened list.
                    Configs.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Tears down each non-null config with the same steps as Remove. The list is emptied in
        /// one call after the loop, so indexes stay valid while iterating.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < Configs.Count; i++)
            {
                var config = Configs[i];
                if (config != null)
                {
                    config.Manager = null;
                    LineEngine?.RaiseDeviceEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove,
                        LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress,
                        config.DeviceType, false, 255));

                    SetDeviceToOffline(config.ProtocolType, config.ShortAddress);

                    config.Dispose();
                }
            }

            Configs.Clear();
        }

        /// <summary>
        /// Only sets IsFound to false; the device object stays in the engine's collection, and an
        /// address with no device is ignored.
        /// </summary>
        public void SetDeviceToOffline(DaliProtocolType protocolType, byte shortAddress)
        {
            var device = LineEngine.Devices.GetDaliDevice(protocolType, shortAddress);
            if (device != null)
            {
                device.IsFound = false;
            }
        }

        /// <summary>
        /// Drops the last config at this protocol type and address whose DeviceId is Guid.Empty,
        /// raising its Remove event. Configs that carry a device id are left in place, and the
        /// device object is not touched.
        /// </summary>
        public void RemoveDeviceFromMaster(DaliProtocolType protocolType, byte shortAddress)
        {
            var count = Configs.Count;
            for (var i = count - 1; i >= 0; i--)
            {
                var device = Configs[i];
                if ((device != null) && (device.ProtocolType == protocolType) &&
                    (device.ShortAddress == shortAddress) && (device.DeviceId == Guid.Empty))
                {
                    LineEngine?.RaiseDeviceEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove,
                        LineEngine.Id, device.DeviceId, LineEngine.LineNo, device.ProtocolType, device.ShortAddress,
                        device.DeviceType, false, 255));
                    device.Dispose();
                    Configs.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears every config at this protocol type and address, walking backwards so that
        /// RemoveAt never skips an entry. Configs that are not input configs are always disposed
        /// and removed. An input config is kept while its instance manager reports instances;
        /// otherwise it is removed only when its DeviceId is empty.
        /// </summary>
        public void RemoveDeviceFromMaster(DaliProtocolType protocolType, byte shortAddress, byte clearInstanceNo)
        {
            var count = Configs.Count;
            for (var i = count - 1; i >= 0; i--)
            {
                var deviceConfig = Configs[i];
                if ((deviceConfig != null) && (deviceConfig.ProtocolType == protocolType) &&
                    (deviceConfig.ShortAddress == shortAddress))
                {
                    var lineEngine = LineEngine.Devices.GetDaliDevice(deviceConfig.ProtocolType, deviceConfig.ShortAddress);
                    var deviceId = deviceConfig.DeviceId;
                    var removeInputDevice = true;

                    var inputDeviceConfig = deviceConfig as InputDeviceData;
                    if (inputDeviceConfig != null)
                    {
                        // For input configs, the event carries the id of instance clearInstanceNo
                        // rather than the config's own id. The value 255 also clears the config's
                        // DeviceId, which makes it removable once no instances remain.
                        deviceId = inputDeviceConfig.ObjManager.GetDeviceId(clearInstanceNo);
                        if (clearInstanceNo == 255)
                        {
                            deviceConfig.DeviceId = Guid.Empty;
                        }

                        // Example: GetCount returns 2, so the config is kept. GetCount returns 0
                        // with clearInstanceNo 255: DeviceId was just emptied, so it is removed.
                        // GetCount returns 0 with clearInstanceNo 3 and a non-empty DeviceId, so
                        // it is kept.
                        if (inputDeviceConfig.ObjManager.GetCount() > 0)
                        {
                            removeInputDevice = false;
                        }
                        else
                        {
                            removeInputDevice = deviceConfig.DeviceId == Guid.Empty;
                        }

                        // Publishes the serialized remaining instance ids as a value change of the
                        // instance property, whether or not the config is then kept.
                        deviceConfig.OnPropertyValueChanged(inputDeviceConfig.InstanceProperty, new List<DaliKeyValuePair>
                                {
                                    new DaliKeyValuePair(DaliDevicePropertyIds.PropIdInpClearInstanceIds,
                                        inputDeviceConfig.ObjManager.SerializeIds())
                                });
                    }

                    // The found flag is read before the device is reset below, so it reports the
                    // state at the moment of removal.
                    LineEngine?.RaiseDeviceEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove,
                        LineEngine.Id, deviceId, LineEngine.LineNo, deviceConfig.ProtocolType, deviceConfig.ShortAddress,
                        deviceConfig.DeviceType, (lineEngine != null) && (lineEngine.IsFound), 255));

                    if (removeInputDevice)
                    {
                        deviceConfig.Dispose();
                        Configs.RemoveAt(i);
                    }

                    if (lineEngine != null)
                    {
                        // The device object is marked not found and loses its device id even when
                        // the config itself is kept.
                        lineEngine.IsFound = false;
                        lineEngine.DeviceId = Guid.Empty;
                        if (DaliLineEngine.AlwaysKeepDevicesOnMaster)
                        {
                            if (lineEngine.IsKnown == false)
                            {
                                LineEngine.Devices.Remove(lineEngine, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans from the end, so with several configs at one address the most recently added wins;
        /// returns null when none match.
        /// </summary>
        public DaliDeviceConfig GetDeviceConfig(DaliProtocolType protocolType, byte shortAddress)
        {
            var count = Configs.Count;
            for (var i = count - 1; i >= 0; i--)
            {
                var deviceConfig = Configs[i];

                if ((deviceConfig != null) &&
                    (deviceConfig.ProtocolType == protocolType) &&
                    (deviceConfig.ShortAddress == shortAddress))
                {
                    return deviceConfig;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards a value change only when both a device object and a config exist at the event's
        /// address. The device gets its own property and the config's property, both looked up by
        /// the event's property id.
        /// </summary>
        public void UpdateProperty(DaliDevicePropertyEventArgs e)
        {
            if ((e == null) || (e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.PropertyValueChanged))
            {
                return;
            }

            var devLine = LineEngine.Devices.GetDaliDevice(e.ProtocolType, e.ShortAddress);
            if (devLine == null)
            {
                return;
            }

            var devConfig = GetDeviceConfig(e.ProtocolType, e.ShortAddress);
            if (devConfig == null)
            {
                return;
            }

            var deviceProperty = devLine.Properties.GetProperty(e.PropertyId);
            var configProperty = devConfig.Properties.GetProperty(e.PropertyId);

            devLine.OnPropertyValueChanged(deviceProperty, configProperty, false);
        }

        public void UpdateLineDevice(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state,
            bool have80Ballast, bool emgRestartEvenIfLightIsOff, Guid deviceId, DaliDeviceType deviceType)
        {
        }

        public void UpdateDevice(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType,
            bool createDevice)
        {
        }

        #region GetConfigState

        /// <summary>
        /// The first config whose DeviceId equals deviceId decides the result. It is returned when
        /// type is None or equals the config's protocol type; otherwise the method returns null.
        /// </summary>
        public DaliDeviceConfig GetConfigState(Guid deviceId, DaliProtocolType type)
        {
            for (var i = 0; i < Configs.Count; i++)
            {
                var config = Configs[i];
                if ((config != null) && (config.DeviceId == deviceId))
                {
                    if ((type != DaliProtocolType.None) && (type != config.ProtocolType))
                    {
                        return null;
                    }

                    return config;
                }
            }

            return null;
        }

        #endregion
    }
}
