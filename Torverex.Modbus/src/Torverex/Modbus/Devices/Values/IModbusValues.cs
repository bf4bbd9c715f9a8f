using System;
using System.Collections.Generic;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus.Devices.Values
{
    /// <summary>
    /// The values of one device, by identifier.
    /// </summary>
    public interface IModbusValues : IDisposable
    {
        IReadOnlyList<IModbusValue> Values { get; }

        IModbusValue GetValueByIdentifier(string identifier);

        bool AddValue(IModbusValue value);

        bool RemoveValue(string identifier);

        IModbusValue CreateModbusValueByValueConfig(IValueConfig valueConfig);
    }
}
