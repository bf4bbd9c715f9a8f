using System.Collections.Generic;

namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// The value configurations of one device configuration, by identifier.
    /// </summary>
    public interface IValueConfigs
    {
        IReadOnlyList<IValueConfig> Configs { get; }

        IValueConfigGroups Groups { get; }

        bool ContainsValueConfig(string identifier);

        IValueConfig GetValueConfig(string identifier);

        bool AddValueConfig(IValueConfig valueConfig);

        bool RemoveValueConfig(string identifier);
    }
}
