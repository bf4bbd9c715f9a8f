using System;
using System.Collections.Generic;

namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// The device configurations known to a manager, by id and by name.
    /// </summary>
    public interface IDeviceConfigs
    {
        IReadOnlyList<IDeviceConfig> Configs { get; }

        bool AddDeviceConfig(IDeviceConfig deviceConfig);

        bool RemoveDeviceConfig(Guid id);

        IDeviceConfig GetDeviceConfigByName(string name);

        IDeviceConfig GetDeviceConfigById(Guid id);
    }
}
