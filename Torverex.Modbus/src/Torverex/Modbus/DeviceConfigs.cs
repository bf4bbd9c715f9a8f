using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus
{
    /// <summary>
    /// Device configurations indexed by id and by name. Both indexes are updated together under
    /// syncRoot and each config appears in both.
    /// </summary>
    internal sealed class DeviceConfigs : IDeviceConfigs
    {
        public IReadOnlyList<IDeviceConfig> Configs
        {
            get
            {
                lock (syncRoot)
                {
                    // Returns a snapshot copy so callers can enumerate it without holding the
                    // lock.
                    return configsByName.Values.ToList();
                }
            }
        }

        public bool AddDeviceConfig(IDeviceConfig deviceConfig)
        {
            if (deviceConfig == null) return false;
            lock (syncRoot)
            {
                if (configsById.ContainsKey(deviceConfig.Id)) return false;
                string baseName = deviceConfig.Name;
                var appendNumber = 0;
                // A name clash is resolved by renaming the incoming config with a suffix: a second
                // "Pump" becomes "Pump_1", and a third becomes "Pump_2".
                while (configsByName.ContainsKey(deviceConfig.Name))
                {
                    appendNumber++;
                    deviceConfig.Name = baseName + @"_" + appendNumber.ToString();
                }

                // The cast throws for configs that are not DeviceConfig, after the name may already have
                // been changed.
                configsById.Add(deviceConfig.Id, (DeviceConfig)deviceConfig);
                configsByName.Add(deviceConfig.Name, (DeviceConfig)deviceConfig);
            }

            return true;
        }

        public bool RemoveDeviceConfig(Guid id)
        {
            if (id == Guid.Empty) return false;
            lock (syncRoot)
            {
                if (configsById.TryGetValue(id, out DeviceConfig deviceConfig))
                {
                    configsByName.Remove(deviceConfig.Name);
                    configsById.Remove(deviceConfig.Id);
                    return true;
                }
            }

            return false;
        }

        public IDeviceConfig GetDeviceConfigByName(string name)
        {
            lock (syncRoot)
            {
                if (configsByName.TryGetValue(name, out DeviceConfig deviceConfig))
                {
                    return deviceConfig;
                }
            }

            return null;
        }

        public IDeviceConfig GetDeviceConfigById(Guid id)
        {
            lock (syncRoot)
            {
                if (configsById.TryGetValue(id, out DeviceConfig deviceConfig))
                {
                    return deviceConfig;
                }
            }

            return null;
        }

        private readonly object syncRoot = new object();
        private readonly Dictionary<Guid, DeviceConfig> configsById;

        private readonly Dictionary<string, DeviceConfig> configsByName;

        public DeviceConfigs()
        {
            configsById = new Dictionary<Guid, DeviceConfig>();
            configsByName = new Dictionary<string, DeviceConfig>();
        }
    }
}
