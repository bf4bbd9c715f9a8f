using System;
using System.Net;
using System.Threading;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// A.ModbusTcpInterface (through A.ModbusTcpClient) for a Modbus TCP device of the device
  /// model, against the Modbus TCP stand-in on loopback.
  /// </summary>
  public class ModbusTcpInterfaceTests : IDisposable
  {
    private readonly ModbusTcpStandIn _server = new ModbusTcpStandIn();
    private A.ModbusTcpInterface _interface;

    public void Dispose()
    {
      _interface?.Dispose();
      _server.Dispose();
    }

    private static ISystemDevice NewDevice(IPAddress address, int port, bool active)
    {
      var model = new SystemModel();
      var type = new SystemDeviceType("Modbus", null, "TcpConnection", null, null, false, new IAttributeDescriptorBase[0]);
      type.CreateBusInterface(ModbusBusInterface.Type, "Modbus");
      model.RegisterEndpointDeviceType(type);
      ISystemDevice device = model.Create(type, Guid.NewGuid());
      IBusInterface bus = device.FindSoleInterface(ModbusBusInterface.Type);
      bus.SetAttributeValue(ModbusBusInterface.AttributeIp, address);
      bus.SetAttributeValue(ModbusBusInterface.AttributePort, port);
      bus.SetAttributeValue(ModbusBusInterface.AttributeActive, active);
      return device;
    }

    private static LiveModbusInterface NewLive(ISystemDevice device, int port)
      => new LiveModbusInterface(DevicesManagerTests.DefaultProxy.Create<Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager>(), device, new IPEndPoint(IPAddress.Loopback, port),
        new StringPropertyDescriptor("LiveName", PropertyAccess.ReadOnly, true, "name", string.Empty));

    private static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
      return SpinWait.SpinUntil(condition, timeoutMs);
    }

    [Fact]
    public void ActiveDeviceConnectsToServerAndGoesOfflineWhenServerDropsIt()
    {
      ISystemDevice device = NewDevice(IPAddress.Loopback, _server.Port, true);
      LiveModbusInterface live = NewLive(device, _server.Port);

      _interface = new A.ModbusTcpInterface(device, live);

      Assert.True(WaitFor(() => live.IsOnline && live.IsAvailable), "interface did not come online");

      // The stand-in takes the connection on its own thread, so it may not hold it yet when the interface is online.
      Assert.True(WaitFor(() => { _server.DropClient(); return !live.IsOnline && !live.IsAvailable; }), "interface stayed online");
    }

    [Fact]
    public void ClearingActiveAttributeOfBusInterfaceClosesConnection()
    {
      ISystemDevice device = NewDevice(IPAddress.Loopback, _server.Port, true);
      LiveModbusInterface live = NewLive(device, _server.Port);
      _interface = new A.ModbusTcpInterface(device, live);
      Assert.True(WaitFor(() => live.IsOnline), "interface did not come online");

      IBusInterface bus = device.FindSoleInterface(ModbusBusInterface.Type);
      bus.SetAttributeValue(ModbusBusInterface.AttributeActive, false);
      _interface.HandleAttributeChanged(bus.GetAttribute(ModbusBusInterface.AttributeActive));

      Assert.False(live.IsOnline);
      Assert.False(_interface.IsActive);
    }

    [Fact]
    public void NoServerAtEndpointLeavesInterfaceOffline()
    {
      int port = _server.Port;
      _server.Dispose();
      ISystemDevice device = NewDevice(IPAddress.Loopback, port, true);
      LiveModbusInterface live = NewLive(device, port);
      bool everOnline = false;
      live.IsOnlineChanged += (s, e) => everOnline |= live.IsOnline;

      _interface = new A.ModbusTcpInterface(device, live);

      Thread.Sleep(1000);
      Assert.False(everOnline);
      Assert.False(live.IsAvailable);
    }

    [Fact]
    public void InactiveDeviceDoesNotConnect()
    {
      ISystemDevice device = NewDevice(IPAddress.Loopback, _server.Port, false);
      LiveModbusInterface live = NewLive(device, _server.Port);

      _interface = new A.ModbusTcpInterface(device, live);

      Thread.Sleep(500);
      Assert.False(live.IsOnline);
    }
  }
}
