using System.Diagnostics;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Xunit;

namespace Torverex.Tests.Modbus
{
  /// <summary>
  /// The Modbus manager as SympholightCore's ExternalModbusManager uses it: configurations and
  /// serial devices from ModbusManagerFactory, frames out through SendDataFrameToDevice and back
  /// through ReceiveDataFrameFromDevice, answered by a device stand-in.
  /// </summary>
  // The process holds one Modbus manager: disposing an ExternalModbusManager (BlocksModbusTests) disposes every device in it.
  [Collection("IoC")]
  public class ModbusManagerTests : IDisposable
  {
    private const byte BusId = 5;
    private readonly IModbusManager _manager = ModbusManagerFactory.GetModbusManager();
    private readonly List<Guid> _deviceIds = new List<Guid>();

    public void Dispose()
    {
      foreach (Guid id in _deviceIds)
      {
        _manager.ModbusDevices.DeleteModbusDevice(id);
      }
    }

    [Fact]
    public void SerialBusGroupPollsRegistersAtRefreshTimeAndUpdatesValue()
    {
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn,
        Value("Power", ModbusValueType.Int32, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 0.001,
          (0x11, HighLow.High), (0x11, HighLow.Low), (0x10, HighLow.High), (0x10, HighLow.Low)));
      standIn.Registers[0x10] = 0x5678;
      standIn.Registers[0x11] = 0x1234;
      var changed = new ManualResetEventSlim();
      device.ModbusValueChanged += (s, e) => { if (e.ModbusValueObject.Identifier == "Power") changed.Set(); };

      Start(device);

      Assert.True(standIn.Requests.TryTake(out byte[] request, 5000));
      var watch = Stopwatch.StartNew();
      // address 5, read holding registers, start 0x0010, count 2, CRC16
      Assert.Equal(new byte[] { BusId, 0x03, 0x00, 0x10, 0x00, 0x02 }, request.Take(6).ToArray());
      Assert.Equal(8, request.Length);
      Assert.True(ModbusDeviceStandIn.CheckCrc(request));

      Assert.True(changed.Wait(5000));
      IModbusValue value = device.ModbusValues.GetValueByIdentifier("Power");
      Assert.Equal(0x12345678, (int)value.Value);
      Assert.Equal(0x12345678 * 0.001, value.ScaledValue, 6);
      Assert.Equal(ModbusValueResponseState.Ok, value.ReadResponse);

      // The next poll comes one refresh time (1 s) later.
      Assert.True(standIn.Requests.TryTake(out _, 5000));
      Assert.InRange(watch.ElapsedMilliseconds, 900, 4000);
    }

    [Fact]
    public void AnswerFramesSetEachValueType()
    {
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn,
        Value("Relay", ModbusValueType.Bool, ModbusReadFunction.ReadCoils, ModbusWriteFunction.Disable, 1, 1.0, (0x30, HighLow.High), (0x30, HighLow.Low)),
        Value("Offset", ModbusValueType.Int16, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 1.0, (0x40, HighLow.High), (0x40, HighLow.Low)),
        Value("Count", ModbusValueType.UInt16, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 1.0, (0x41, HighLow.High), (0x41, HighLow.Low)),
        Value("Energy", ModbusValueType.UInt32, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 1.0, (0x43, HighLow.High), (0x43, HighLow.Low), (0x42, HighLow.High), (0x42, HighLow.Low)),
        Value("Voltage", ModbusValueType.Float32, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 1.0, (0x45, HighLow.High), (0x45, HighLow.Low), (0x44, HighLow.High), (0x44, HighLow.Low)));
      standIn.Coils[0x30] = true;
      standIn.Registers[0x40] = unchecked((ushort)(short)-123);
      standIn.Registers[0x41] = 0xBEEF;
      standIn.Registers[0x42] = 0xBEEF;
      standIn.Registers[0x43] = 0xDEAD;
      standIn.Registers[0x44] = 0x0000;
      standIn.Registers[0x45] = 0x4148; // 12.5f
      // The read state turns Ok just before the value is set, so the change events are awaited.
      var changed = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
      device.ModbusValueChanged += (s, e) => changed[e.ModbusValueObject.Identifier] = true;

      Start(device);

      Assert.True(SpinWait.SpinUntil(() => changed.Count == 5, 8000));
      Assert.True((bool)Read(device, "Relay"));
      Assert.Equal((short)-123, (short)Read(device, "Offset"));
      Assert.Equal((ushort)0xBEEF, (ushort)Read(device, "Count"));
      Assert.Equal(0xDEADBEEF, (uint)Read(device, "Energy"));
      Assert.Equal(12.5f, (float)Read(device, "Voltage"));
    }

    [Fact]
    public void ValueOnRegistersApartIsReadWithOneRequestPerRange()
    {
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn,
        Value("Split", ModbusValueType.Int32, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 5, 1.0,
          (0x12, HighLow.High), (0x12, HighLow.Low), (0x10, HighLow.High), (0x10, HighLow.Low)));
      standIn.Registers[0x10] = 0x0002;
      standIn.Registers[0x12] = 0x0001;
      var changed = new ManualResetEventSlim();
      device.ModbusValueChanged += (s, e) => changed.Set();

      Start(device);

      Assert.True(changed.Wait(5000));
      Assert.Equal(0x00010002, (int)Read(device, "Split"));
      Assert.True(standIn.Requests.TryTake(out byte[] first, 0));
      Assert.True(standIn.Requests.TryTake(out byte[] second, 0));
      Assert.Equal(new byte[] { BusId, 0x03, 0x00, 0x10, 0x00, 0x01 }, first.Take(6).ToArray());
      Assert.Equal(new byte[] { BusId, 0x03, 0x00, 0x12, 0x00, 0x01 }, second.Take(6).ToArray());
    }

    [Fact]
    public void WritingValueQueuesWriteRequestAndReportsResponseState()
    {
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn,
        Value("Setpoint", ModbusValueType.UInt16, ModbusReadFunction.None, ModbusWriteFunction.WriteSingleRegister, 0, 1.0, (0x20, HighLow.High), (0x20, HighLow.Low)));
      var written = new ManualResetEventSlim();
      device.ModbusValueResponseStateChanged += (s, e) =>
      {
        if (e.ReadWriteType == ReadWriteType.Write && e.ResponseState == ModbusValueResponseState.Ok) written.Set();
      };
      Start(device);

      device.ModbusValues.GetValueByIdentifier("Setpoint").Value = (ushort)0xABCD;

      Assert.True(standIn.Requests.TryTake(out byte[] request, 5000));
      Assert.Equal(new byte[] { BusId, 0x06, 0x00, 0x20, 0xAB, 0xCD }, request.Take(6).ToArray());
      Assert.True(ModbusDeviceStandIn.CheckCrc(request));
      Assert.True(written.Wait(5000));
      Assert.Equal((ushort)0xABCD, standIn.Registers[0x20]);
      Assert.Equal(ModbusValueResponseState.Ok, device.ModbusValues.GetValueByIdentifier("Setpoint").WriteResponse);
    }

    [Fact]
    public void WritingAValueReadsItsDependentValueAgainAfterItsDelay()
    {
      // The written value is not polled itself (refresh time 0); "Actual" is polled once a minute and read again 100 ms after a write.
      IValueConfig setpoint = _manager.Factory.CreateValueConfig("Setpoint", "", "", ModbusValueType.UInt16, ModbusReadFunction.None, ModbusWriteFunction.WriteSingleRegister, 0,
        new[] { _manager.Factory.CreateByteAddressMapping(0x20, HighLow.High), _manager.Factory.CreateByteAddressMapping(0x20, HighLow.Low) },
        new[] { _manager.Factory.CreateValueRefreshTime("Actual", 100) }, 250, 1.0, "");
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn, setpoint,
        Value("Actual", ModbusValueType.UInt16, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 60, 1.0, (0x21, HighLow.High), (0x21, HighLow.Low)));
      standIn.Registers[0x21] = 0x0001;
      var changed = new ManualResetEventSlim();
      device.ModbusValueChanged += (s, e) => { if (e.ModbusValueObject.Identifier == "Actual") changed.Set(); };
      Start(device);
      Assert.True(changed.Wait(5000));
      Assert.Equal((ushort)0x0001, (ushort)Read(device, "Actual"));
      changed.Reset();

      standIn.Registers[0x21] = 0x0042;
      device.ModbusValues.GetValueByIdentifier("Setpoint").Value = (ushort)0x0042;

      Assert.True(changed.Wait(5000));
      Assert.Equal((ushort)0x0042, (ushort)Read(device, "Actual"));
    }

    [Theory]
    [InlineData(false, ModbusValueResponseState.NoResponse)]
    [InlineData(true, ModbusValueResponseState.ErrorResponse)]
    public void BadAnswerMarksResponseStateAndKeepsValue(bool exceptionResponse, ModbusValueResponseState expected)
    {
      ISerialModbusDevice device = CreateDevice(out ModbusDeviceStandIn standIn,
        Value("Level", ModbusValueType.Int16, ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1, 1.0, (0x50, HighLow.High), (0x50, HighLow.Low)));
      standIn.Registers[0x50] = 0x0102;
      standIn.Answer = request =>
      {
        if (exceptionResponse)
        {
          // exception code 2: illegal data address
          return ModbusDeviceStandIn.WithCrc(new byte[] { request[0], (byte)(request[1] | 0x80), 0x02 });
        }
        byte[] answer = standIn.AnswerFromMemory(request);
        answer[answer.Length - 1] ^= 0xFF; // wrong CRC
        return answer;
      };
      var marked = new ManualResetEventSlim();
      bool valueChanged = false;
      device.ModbusValueResponseStateChanged += (s, e) =>
      {
        if (e.ReadWriteType == ReadWriteType.Read && e.ResponseState == expected) marked.Set();
      };
      device.ModbusValueChanged += (s, e) => valueChanged = true;

      Start(device);

      Assert.True(marked.Wait(5000));
      IModbusValue value = device.ModbusValues.GetValueByIdentifier("Level");
      Assert.Equal(expected, value.ReadResponse);
      Assert.Equal((short)0, (short)value.Value);
      Assert.False(valueChanged);
    }

    [Fact]
    public void DisposingTheSharedManagerLetsTheNextRequestCreateANewOne()
    {
      IModbusManager disposed = ModbusManagerFactory.GetModbusManager();
      IModbusManager reference = disposed;
      ModbusManagerFactory.DisposeModbusManager(ref reference);

      Assert.Null(reference);
      Assert.NotSame(disposed, ModbusManagerFactory.GetModbusManager());
    }

    private ISerialModbusDevice CreateDevice(out ModbusDeviceStandIn standIn, params IValueConfig[] values)
    {
      IDeviceConfig config = _manager.Factory.CreateDeviceConfig(Guid.NewGuid(), "Test device " + Guid.NewGuid(), 1000);
      foreach (IValueConfig value in values)
      {
        Assert.True(config.ValueConfigs.AddValueConfig(value));
      }
      Assert.True(_manager.DeviceConfigs.AddDeviceConfig(config));

      ISerialModbusDevice device = _manager.Factory.CreateSerialModbusDevice(Guid.NewGuid(), config.Id, "Meter", BusId, Guid.NewGuid());
      standIn = new ModbusDeviceStandIn(device);
      Assert.True(_manager.ModbusDevices.AddModbusDevice(device));
      _deviceIds.Add(device.Id);
      return device;
    }

    private static void Start(IModbusDevice device)
    {
      device.SetCanDoValueProcessing(true, 0);
      device.IsActive = true;
    }

    private static object Read(IModbusDevice device, string identifier)
    {
      return device.ModbusValues.GetValueByIdentifier(identifier).Value;
    }

    private IValueConfig Value(string identifier, ModbusValueType type, ModbusReadFunction read, ModbusWriteFunction write,
      int refreshTimeInSeconds, double scaleFactor, params (ushort Address, HighLow Half)[] mappings)
    {
      IValueConfig config = _manager.Factory.CreateValueConfig(identifier, "", "", type, read, write, refreshTimeInSeconds,
        mappings.Select(m => _manager.Factory.CreateByteAddressMapping(m.Address, m.Half)).ToArray(),
        new IValueRefreshTime[0], 250, scaleFactor, "");
      Assert.NotNull(config);
      return config;
    }
  }
}
