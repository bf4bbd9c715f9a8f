namespace Torverex.Devices.Contracts.Internal.Interfaces.Modbus;

/// <summary>
/// Presents a modbus interface aggregated in a hardware controller.
/// </summary>
public interface IModbusSerialInterface : IFunctionalInterface
{
    /// <summary>
    /// Occurs when new special data was received over the Modbus interface.
    /// </summary>
    event EventHandler<ModbusDataReceivedEventArgs> DataReceived;

    /// <summary>
    /// Occurs when the configuration of the Modbus interface has changed.
    /// </summary>
    event EventHandler SerialBusChanged;
}
