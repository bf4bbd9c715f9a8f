namespace Torverex.Devices.Contracts.Internal.Interfaces.Modbus;

/// <summary>
/// Presents a modbus interface aggregated in a hardware controller.
/// </summary>
public interface IModbusTcpInterface : IFunctionalInterface
{
    /// <summary>
    /// Occurs when new special data was received over the Modbus interface.
    /// </summary>
    event EventHandler<ModbusDataReceivedEventArgs> DataReceived;
}
