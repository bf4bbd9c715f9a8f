namespace Torverex.Devices.Interfaces.Modbus
{
  /// <summary>
  /// Marks a live RS-485 endpoint that carries a MODBUS device, whether on a local serial link or
  /// behind a telnet serial bridge.
  /// </summary>
  internal interface ILiveModbusSerialInterface
  {
  }
}
