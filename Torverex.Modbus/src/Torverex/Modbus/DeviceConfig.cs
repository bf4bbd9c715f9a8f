using System;
using System.Diagnostics;
using Torverex.Modbus;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus
{
    /// <summary>
    /// A device configuration. The id must not be empty. The response timeout is clamped to
    /// 150..60000 ms, so 50 becomes 150 and 90000 becomes 60000.
    /// </summary>
    internal sealed class DeviceConfig : IDeviceConfig
    {
        internal DeviceConfig(Guid id, string name, int responseTimeoutInMilliseconds)
        {
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentException(@"Id was not set.");
            }

            valueConfigs = new ModbusValueConfigs();
            responseTimeout = responseTimeoutInMilliseconds < 150 ? 150 : responseTimeoutInMilliseconds > 60000 ? 60000 : responseTimeoutInMilliseconds;
            this.id = id;
            Name = name;
        }

        private readonly ModbusValueConfigs valueConfigs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int responseTimeout;

        public Guid Id
        {
            get => id;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }

        public IValueConfigs ValueConfigs
        {
            get => valueConfigs;
        }

        public int ResponseTimeoutInMilliseconds
        {
            get => responseTimeout;
        }
    }
}
