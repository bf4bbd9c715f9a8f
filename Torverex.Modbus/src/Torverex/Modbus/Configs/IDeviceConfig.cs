using System;

namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// A device type: its values and the time it is given to answer.
    /// </summary>
    public interface IDeviceConfig
    {
        Guid Id { get; }

        string Name { get; set; }

        string Description { get; set; }

        IValueConfigs ValueConfigs { get; }

        int ResponseTimeoutInMilliseconds { get; }
    }
}
