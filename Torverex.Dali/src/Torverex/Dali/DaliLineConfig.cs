/*
 * Keeps the list of device configs for one DALI line and keeps the line engine's device list and
 * events in step with it. Adding a config first removes any config with the same protocol and
 * short address. If the engine has no device at that address, adding creates one in the Offline
 * state. The new config is then linked to this line, and the engine gets an Add event. Every
 * removal path raises a Remove event, clears the device's IsAdded flag and disposes the removed
 * config. OnPropertyChanged passes a modified property from the matching config to the matching
 * device.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali
{
    internal sealed class DaliLineConfig : DaliLineConfigBase, IDisposable
    {
        #region Fields
        private bool _isDisposed = false;
        /// <summary>
        /// Holds this line's configs. DeleteDaliBallastConfig, Clear and
        /// DeleteBallastConfigByShortAddr dispose each config they remove.
        /// </summary>
        private readonly List<DaliBallastConfig> _configs;
        private readonly DaliLineEngine _lineEngine;
        #endregion Fields

        #region Constructors
        internal DaliLineConfig(DaliLineEngine lineEngine)
        {
            _lineEngine = lineEngine;
            _configs = new List<DaliBallastConfig>();
        }
        #endregion Constructors

        #region Methods
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            // Only empties the list; the configs in it are not disposed here.
            _configs.Clear();
        }
        #endregion Methods

        #region Properties
        public List<DaliBallastConfig> Configs
        {
            get { return _configs; }
        }
        public DaliLineEngine LineEngine
        {
            get { return _lineEngine; }
        }
        #endregion Properties

        #region DaliBallastConfig methods
        public void AddDaliBallastConfig(DaliBallastConfig config)
        {
            if (config == null)
            {
                return;
            }
            // Only short addresses 0 to 63 are accepted. A config with address 64 or higher is
            // dropped without notice or event.
            if (config.ShortAddress >= 64)
            {
                return;
            }
            // Keeps at most one config per protocol and address. For example, adding a second
            // DaliStandard config for address 5 first removes the old one and raises a Remove
            // event for it.
            var foundConfig = LookupConfigByShortAddr(config.ProtocolType, config.ShortAddress);
            if (foundConfig != null)
            {
                DeleteBallastConfigByShortAddr(config.ProtocolType, config.ShortAddress);
            }
            // When the engine has no device at this address, one is created in the Offline state
            // with the line engine id and the config's device type. Only DaliStandard and
            // SyrovioInput get a device; for any other protocol no device is created.
            var foundDevice = LineEngine.Devices.Lookup(config.ProtocolType, config.ShortAddress);
            if (foundDevice == null)
            {
                DaliBallast device = null;
                switch (config.ProtocolType)
                {
                    case DaliProtocolType.DaliStandard:
                        device = new DaliStandardBallast(config.ShortAddress, 0, LineEngine.Id, Engine.DaliDeviceState.Offline, false, false, config.DeviceType);
                        break;
                    case DaliProtocolType.SyrovioInput:
                        device = new Syrovio_DaliInput(config.ShortAddress, 0, LineEngine.Id, Engine.DaliDeviceState.Offline, false, false, config.DeviceType);
                        break;
                }
                if (device != null)
                {
                    foundDevice = device;
                    LineEngine.Devices.AddBallast(foundDevice);
                }
            }
            // The config is linked to this line before it goes into the list, so its property
            // collection also points at this line config.
            config.LineConfig = this;
            Configs.Add(config);
            // Skipped when no device exists or could be created.
            foundDevice?.SetConfigId(config);
            // The Add event reports the device's IsControlGear value, or false when there is no
            // device.
            LineEngine?.OnDevicesChanged(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Add, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, (foundDevice == null) ? false : foundDevice.IsControlGear));
        }
        
        public void DeleteDaliBallastConfig(DaliBallastConfig config)
        {
            if (config == null)
            {
                return;
            }
            // Matches by reference, not by address. A config that is not in the list causes no
            // change.
            for (int i = 0; i < Configs.Count; i++)
            {
                if (ReferenceEquals(Configs[i], config))
                {
                    // Steps run in this order: detach the config, raise the Remove event, clear
                    // IsAdded, dispose, then remove the entry from the list.
                    config.LineConfig = null;
                    LineEngine?.OnDevicesChanged(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false));
                    // Only resets the device's IsAdded flag; the device stays in the engine's
                    // list.
                    UpdateAddressAddedFlag(config.ProtocolType, config.ShortAddress);
                    config.Dispose();
                    Configs.RemoveAt(i);
                    return;
                }
            }
        }
        
        public void Clear()
        {
            // Null entries are skipped. The list is emptied once after the loop, so indexes stay
            // valid while iterating.
            for (int i = 0; i < Configs.Count; i++)
            {
                var config = Configs[i];
                if (config != null)
                {
                    config.LineConfig = null;
                    LineEngine?.OnDevicesChanged(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false));
                    UpdateAddressAddedFlag(config.ProtocolType, config.ShortAddress);
                    config.Dispose();
                }
            }
            Configs.Clear();
        }
        
        /// <summary>
        /// Does nothing if the engine has no device at that protocol and address.
        /// </summary>
        public void UpdateAddressAddedFlag(DaliProtocolType protocolType, byte shortAddress)
        {
            var foundDevice = LineEngine.Devices.Lookup(protocolType, shortAddress);
            if (foundDevice != null)
            {
                foundDevice.IsAdded = false;
            }
        }
        
        public void DeleteBallastConfigByShortAddr(DaliProtocolType protocolType, byte shortAddress)
        {
            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            // Every matching config is removed.
            for (int i = Configs.Count - 1; i >= 0; i--)
            {
                var config = Configs[i];
                if ((config?.ProtocolType == protocolType) && (config.ShortAddress == shortAddress))
                {
                    var foundDevice = LineEngine.Devices.Lookup(config.ProtocolType, config.ShortAddress);
                    // Unlike the other removal paths, this event reports the device's
                    // IsControlGear value, and the config's LineConfig is not set to null.
                    LineEngine?.OnDevicesChanged(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, (foundDevice == null) ? false : foundDevice.IsControlGear));
                    config.Dispose();
                    Configs.RemoveAt(i);
                    if (foundDevice != null)
                    {
                        foundDevice.IsAdded = false;
                        foundDevice.DeviceId = Guid.Empty;
                        // The device is deleted from the engine only when AutoDiscovery is on and
                        // the device is not orphaned. Otherwise it stays, with IsAdded false and
                        // an empty DeviceId.
                        if (DaliLineEngine.AutoDiscovery && !foundDevice.IsOrphane)
                        {
                            LineEngine.Devices.DeleteBallast(foundDevice, false);
                        }
                    }
                }
            }
        }
        
        public DaliBallastConfig LookupConfigByShortAddr(DaliProtocolType protocolType, byte shortAddress)
        {
            // Searches from the end, so if duplicates exist, the most recently added config is
            // returned.
            for (int i = Configs.Count - 1; i >= 0; i--)
            {
                var config = Configs[i];
                if ((config?.ProtocolType == protocolType) && (config.ShortAddress == shortAddress))
                {
                    return config;
                }
            }
            return null;
        }

        public void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Only ValueModified events are handled. A null argument also returns here.
            if (!(e?.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueModified))
            {
                return;
            }
            var device = LineEngine.Devices.Lookup(e.ProtocolType, e.ShortAddress);
            if (device == null)
            {
                return;
            }
            var foundConfig = LookupConfigByShortAddr(e.ProtocolType, e.ShortAddress);
            if (foundConfig == null)
            {
                return;
            }
            var deviceProperty = device.Properties.Lookup(e.PropertyId);
            var configProperty = foundConfig.Properties.Lookup(e.PropertyId);
            // Passes the device's property and the config's property with the same id to the
            // device, which updates from them.
            device.UpdateProperty(deviceProperty, configProperty, false);
        }

        public void OnDeviceDetailsChanged(DaliProtocolType protocolType, byte shortAddress, Engine.DaliDeviceState deviceState, bool controlGear, bool controlDevice, Guid deviceId, DaliDeviceType deviceType)
        {
        }

        public void OnDeviceStatusChanged(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool isOrphane)
        {
        }

        /// <summary>
        /// Searches from the front for the first config whose DeviceId equals id.
        /// </summary>
        public DaliBallastConfig LookupConfig(Guid id, DaliProtocolType protocolType)
        {
            for (int i = 0; i < Configs.Count; i++)
            {
                var config = Configs[i];
                if ((config != null) && (config.DeviceId.Equals(id)))
                {
                    // default(DaliProtocolType) matches any protocol. If the first config with
                    // this id has a different protocol, null is returned and later entries are not
                    // checked.
                    if ((protocolType != default(DaliProtocolType)) && (protocolType != config.ProtocolType))
                    {
                        return null;
                    }
                    return config;
                }
            }
            return null;
        }
        #endregion DaliBallastConfig methods
    }
}
