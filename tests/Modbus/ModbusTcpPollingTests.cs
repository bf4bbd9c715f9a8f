using System.Net;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.Modbus
{
  /// <summary>
  /// A Modbus TCP device from ModbusManagerFactory, polled over TCP against the Modbus TCP
  /// stand-in on loopback (MBAP frames).
  /// </summary>
  // The process holds one Modbus manager: disposing an ExternalModbusManager (BlocksModbusTests) disposes every device in it.
  [Collection("IoC")]
  public class ModbusTcpPollingTests : IDisposable
  {
    private readonly IModbusManager _manager = ModbusManagerFactory.GetModbusManager();
    private readonly ModbusTcpStandIn _server = new ModbusTcpStandIn();
    private ITcpModbusDevice _device;

    public void Dispose()
    {
      if (_device != null)
      {
        _manager.ModbusDevices.DeleteModbusDevice(_device.Id);
      }
      _server.Dispose();
    }

    [Fact]
    public void TcpDevicePollsRegistersOverTcpAndUpdatesValue()
    {
      IDeviceConfig config = _manager.Factory.CreateDeviceConfig(Guid.NewGuid(), "TCP meter " + Guid.NewGuid(), 1000);
      Assert.True(config.ValueConfigs.AddValueConfig(_manager.Factory.CreateValueConfig("Power", "mW", "", ModbusValueType.Int32,
        ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1,
        new[]
        {
          _manager.Factory.CreateByteAddressMapping(0x11, HighLow.High), _manager.Factory.CreateByteAddressMapping(0x11, HighLow.Low),
          _manager.Factory.CreateByteAddressMapping(0x10, HighLow.High), _manager.Factory.CreateByteAddressMapping(0x10, HighLow.Low)
        },
        new IValueRefreshTime[0], 1000, 1.0, "")));
      Assert.True(_manager.DeviceConfigs.AddDeviceConfig(config));
      _server.Registers[0x10] = 0x5678;
      _server.Registers[0x11] = 0x1234;

      _device = _manager.Factory.CreateTcpModbusDevice(Guid.NewGuid(), config.Id, "TCP meter", IPAddress.Loopback, (uint)_server.Port);
      Assert.True(_manager.ModbusDevices.AddModbusDevice(_device));
      using var changed = new ManualResetEventSlim();
      _device.ModbusValueChanged += (s, e) => changed.Set();
      _device.SetCanDoValueProcessing(true, 0);
      _device.IsActive = true;

      Assert.True(_server.Requests.TryTake(out byte[] request, 5000), "no request reached the server");
      // MBAP: protocol 0, length 6, unit 0xFF; PDU: read holding registers, address 0x0010, count 2
      Assert.Equal(new byte[] { 0, 0, 0, 6, 0xFF, 0x03, 0x00, 0x10, 0x00, 0x02 }, request[2..]);
      Assert.True(changed.Wait(10000), "value did not change");
      IModbusValue value = _device.ModbusValues.GetValueByIdentifier("Power");
      Assert.Equal(0x12345678, (int)value.Value);
      Assert.Equal(ModbusValueResponseState.Ok, value.ReadResponse);
    }
  }
}
