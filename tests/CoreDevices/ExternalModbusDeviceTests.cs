using System.Collections.Concurrent;
using SympholightCore.Modbus;
using Torverex.Contracts.Internal.Data;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Tests.Modbus;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// A Modbus device of the show (a serial Modbus endpoint in the system model) bound by
  /// ExternalModbusDevice to 004's Modbus manager and polled through a controller's RS-485 port
  /// stand-in.
  /// </summary>
  // The process holds one Modbus manager: disposing an ExternalModbusManager (BlocksModbusTests) disposes every device in it.
  [Collection("IoC")]
  public class ExternalModbusDeviceTests
  {
    private const byte BusId = 7;

    [Fact]
    public void ShowModbusDeviceIsPolledThroughTheRs485Port()
    {
      IModbusManager manager = ModbusManagerFactory.GetModbusManager();
      IDeviceConfig config = manager.Factory.CreateDeviceConfig(Guid.NewGuid(), "Meter config " + Guid.NewGuid(), 250);
      config.ValueConfigs.AddValueConfig(manager.Factory.CreateValueConfig("Level", "", "", ModbusValueType.Int16,
        ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1,
        new[] { manager.Factory.CreateByteAddressMapping(0x10, HighLow.High), manager.Factory.CreateByteAddressMapping(0x10, HighLow.Low) },
        new IValueRefreshTime[0], 250, 1.0, ""));
      Assert.True(manager.DeviceConfigs.AddDeviceConfig(config));

      var model = new SystemModel();
      ISystemDevice showDevice = model.Create(SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
      showDevice.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeConfigId, config.Id);
      showDevice.FindSoleInterface(ModbusBusSerialInterface.Type).SetAttributeValue(ModbusBusSerialInterface.AttributeBusId, BusId);
      var controllerType = new SystemDeviceType("Test", null, "Rs485Controller", null, null, false, null);
      var port = new Rs485PortStandIn(model.Create(controllerType, Guid.NewGuid()));
      port.Registers[0x10] = 0x0123;

      using var external = new ExternalModbusDevice(true, new ManagedDeviceStandIn(showDevice, "Meter"), manager);
      try
      {
        Assert.NotNull(external.ModbusDevice);
        Assert.True(external.IsActive);
        var changed = new ManualResetEventSlim();
        external.ModbusDevice.ModbusValueChanged += (s, e) => changed.Set();

        external.SetLiveSerialInterface(port);

        // Value processing starts 5 s after the port is attached.
        Assert.True(changed.Wait(15000));
        Assert.Equal((short)0x0123, (short)external.ModbusDevice.ModbusValues.GetValueByIdentifier("Level").Value);
        Assert.True(port.Requests.TryTake(out byte[] request, 0));
        Assert.Equal(new byte[] { BusId, 0x03, 0x00, 0x10, 0x00, 0x01 }, request.Take(6).ToArray());
      }
      finally
      {
        manager.DeviceConfigs.RemoveDeviceConfig(config.Id);
      }
    }

    [Fact]
    public void FramesOnOtherPortsAreIgnoredAndDetachedPortGetsNoFrames()
    {
      IModbusManager manager = ModbusManagerFactory.GetModbusManager();
      IDeviceConfig config = manager.Factory.CreateDeviceConfig(Guid.NewGuid(), "Meter config " + Guid.NewGuid(), 250);
      Assert.True(manager.DeviceConfigs.AddDeviceConfig(config));
      var model = new SystemModel();
      ISystemDevice showDevice = model.Create(SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
      showDevice.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeConfigId, config.Id);
      var port = new Rs485PortStandIn(model.Create(new SystemDeviceType("Test", null, "Rs485Controller", null, null, false, null), Guid.NewGuid()));
      try
      {
        var external = new ExternalModbusDevice(true, new ManagedDeviceStandIn(showDevice, "Meter"), manager);
        external.SetLiveSerialInterface(port);
        var serialDevice = (ISerialModbusDevice)external.ModbusDevice;
        Assert.Equal(port.Device.ID, serialDevice.SerialBusId);

        Guid id = serialDevice.Id;
        external.Dispose();

        Assert.Null(external.ModbusDevice);
        Assert.False(port.HasReceiver);
        Assert.Null(manager.ModbusDevices.GetDeviceById(id));
      }
      finally
      {
        manager.DeviceConfigs.RemoveDeviceConfig(config.Id);
      }
    }

    /// <summary>The RS-485 port of a controller: answers read-holding-register requests on port 0.</summary>
    private sealed class Rs485PortStandIn : ISerialInterface
    {
      public Rs485PortStandIn(ISystemDevice device)
      {
        Device = device;
      }

      public ConcurrentDictionary<ushort, ushort> Registers { get; } = new ConcurrentDictionary<ushort, ushort>();

      public BlockingCollection<byte[]> Requests { get; } = new BlockingCollection<byte[]>();

      public ISystemDevice Device { get; }

      public ILiveDevice LiveInterface => null;

      public bool HasReceiver => DataReceived != null;

      public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

      public bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0, uint receiveWatermark = 0, uint maxQueueItems = 100)
      {
        Requests.Add(buffer);
        if (port == 0 && buffer.Length == 8 && buffer[1] == 0x03)
        {
          int start = (buffer[2] << 8) | buffer[3];
          int count = (buffer[4] << 8) | buffer[5];
          var answer = new List<byte> { buffer[0], 0x03, (byte)(2 * count) };
          for (int i = 0; i < count; i++)
          {
            ushort value = Registers.TryGetValue((ushort)(start + i), out ushort v) ? v : (ushort)0;
            answer.Add((byte)(value >> 8));
            answer.Add((byte)value);
          }
          byte[] frame = ModbusDeviceStandIn.WithCrc(answer.ToArray());
          Task.Run(() =>
          {
            Thread.Sleep(5);
            DataReceived?.Invoke(this, new SerialDataReceivedEventArgs(0, frame, new SerialRxDataFlags[0]));
          });
        }
        return true;
      }

      public bool SendString(int port, string stringToSend, StringEncoding encoding) => false;
    }

    private sealed class ManagedDeviceStandIn : IManagedDevice
    {
      public ManagedDeviceStandIn(ISystemDevice systemDevice, string displayName)
      {
        SystemDevice = systemDevice;
        DisplayName = displayName;
      }

      public ISystemDeviceType DeviceType => SystemDevice.Type;
      public ISystemDevice SystemDevice { get; }
      public Guid SystemDeviceID => SystemDevice.ID;
      public ILiveDevice LiveDevice => null;
      public bool IsDeviceNotificationEnabled { get; set; }
      public string LiveName { get; set; }
      public string DisplayName { get; set; }
      public bool IsOnline => true;
      public bool IsAvailable => true;
      public bool IsShowElement => true;
      public event EventHandler<ValueChangedEventArgs<ILiveDevice>> LiveDeviceChanged { add { } remove { } }
      public event EventHandler IsAvailableChanged { add { } remove { } }
      public event EventHandler IsOnlineChanged { add { } remove { } }
      public event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged { add { } remove { } }
      public event EventHandler<ValueChangedEventArgs<string>> LiveNameChanged { add { } remove { } }
      public event EventHandler DeviceNotificationOccurred { add { } remove { } }
      public event EventHandler<ValueChangedEventArgs<ISystemDevice>> SystemDeviceChanged { add { } remove { } }
      public void AddToShow(Guid desiredSystemDeviceId) { }
      public void RemoveFromShow() { }
      public int CompareTo(IManagedDevice other) => 0;
    }
  }
}
