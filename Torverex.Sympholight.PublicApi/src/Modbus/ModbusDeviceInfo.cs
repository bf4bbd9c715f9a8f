using System;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Model.Devices.Modbus;

namespace Torverex.Sympholight.PublicApi.Modbus
{
    /// <summary>
    ///     This class holds information for a <see cref="ModbusDevice" />.
    /// </summary>
    public class ModbusDeviceInfo
    {
        private readonly ModbusDevice _modbusDevice;

        /// <summary>
        ///     Creates a new instance of a <see cref="ModbusDeviceInfo" />.
        /// </summary>
        /// <param name="modbusDevice"> The modbus device to get the informations from. </param>
        public ModbusDeviceInfo(ModbusDevice modbusDevice)
        {
            // The wrapper reads the device lazily, so the properties below show the device state
            // at serialization time, not at construction time.
            _modbusDevice = modbusDevice ?? throw new ArgumentNullException(nameof(modbusDevice));
        }

        /// <summary>
        ///     The identifier of the modbus device.
        /// </summary>
        public string Identifier => _modbusDevice.Identifier;
        
        /// <summary>
        ///     The name of the modbus device.
        /// </summary>
        public string Name => _modbusDevice.Name;

        /// <summary>
        ///     The values of the modbus device.
        /// </summary>
        public ModbusValueInfo[] Values => _modbusDevice
            .ModbusValueInformation.Values
            .Select(valueInformation => valueInformation.ValueType switch
            {
                "Bool" => (object)_modbusDevice.GetProperty<bool>(valueInformation.ValueIdentifier)?.Value,
                "Float32" => _modbusDevice.GetProperty<float>(valueInformation.ValueIdentifier)?.Value,
                "UInt16" => _modbusDevice.GetProperty<ushort>(valueInformation.ValueIdentifier)?.Value,
                "Int16" => _modbusDevice.GetProperty<short>(valueInformation.ValueIdentifier)?.Value,
                "UInt32" => _modbusDevice.GetProperty<uint>(valueInformation.ValueIdentifier)?.Value,
                "Int32" => _modbusDevice.GetProperty<int>(valueInformation.ValueIdentifier)?.Value,
                _ => null
            } is { } value
                ? new ModbusValueInfo(valueInformation, _modbusDevice.Identifier, value)
                : null)
            .Where(info => info != null)
            .ToArray()!;
    }
}
