using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Modbus.Management;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// A Modbus TCP device of the device model: ModbusTcpInterfaceRepository gives it its live
  /// interface at the configured endpoint, and the factory that DevicesModule registers joins the
  /// two into its functional interface.
  /// </summary>
  public class InterfacesModbusRepositoryTests
  {
    /// <summary>
    /// A Modbus TCP device of a new model at the loopback address (and at <paramref name="port"/>, where one is
    /// given), as the devices manager announces it to a new repository. <paramref name="manager"/> stands in for
    /// the devices manager; <paramref name="recorder"/> is its record of the calls and handlers.
    /// </summary>
    private static ModbusTcpInterfaceRepository RepositoryWithLoopbackDevice(int? port, out ISystemDevice device, out IBusInterface tcp,
      out InterfacesSerialRepositoryTests.IManager manager, out InterfacesSerialRepositoryTests.Recorder recorder)
    {
      var model = new SystemModel();
      model.RegisterEndpointDeviceType(ModbusInterfaceTypes.ModbusTcpType);
      device = model.Create(ModbusInterfaceTypes.ModbusTcpType, Guid.NewGuid());
      tcp = device.FindSoleInterface(ModbusBusTcpInterface.Type);
      tcp.SetAttributeValue(ModbusBusTcpInterface.AttributeIp, IPAddress.Loopback);
      if (port != null)
        tcp.SetAttributeValue(ModbusBusTcpInterface.AttributePort, port.Value);
      manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
      recorder = (InterfacesSerialRepositoryTests.Recorder)(object)manager;

      var repository = new ModbusTcpInterfaceRepository(model, manager, new FunctionalInterfaceProvider());
      var added = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)recorder.Handlers["IDevicesManagerInternal.SystemDevicesAdded"];
      added(manager, new ValueEventArgs<ICollection<ISystemDevice>>(new[] { device }));
      return repository;
    }

    [Fact]
    public void ModbusTcpDeviceGetsLiveInterfaceAtItsEndpointAndFunctionalInterface()
    {
      using var repository = RepositoryWithLoopbackDevice(1502, out ISystemDevice device, out _, out _, out var recorder);

      object[] call = Assert.Single(recorder.AddedLiveDevices);
      var live = Assert.IsType<LiveModbusTcpInterface>(call[0]);
      Assert.Equal(new IPEndPoint(IPAddress.Loopback, 1502), live.Identifier);
      Assert.Equal(LiveDeviceType.ModbusConnection, live.DeviceType);

      IModbusTcpInterface functional = new ModbusTcpFunctionalInterfaceFactory().CreateFunctionalInterface(device, live);
      Assert.Same(live, functional.LiveInterface);
      Assert.Same(device, functional.Device);
      ((IDisposable)functional).Dispose();
    }

    [Fact]
    public void ModbusTcpInterfaceTakesANewAddressAfterItsAddressWasCleared()
    {
      using var repository = RepositoryWithLoopbackDevice(null, out ISystemDevice device, out IBusInterface tcp, out var manager, out var recorder);
      repository.RegisterInterfaceFactory(new ModbusTcpFunctionalInterfaceFactory());
      var live = (ILiveDevice)Assert.Single(recorder.AddedLiveDevices)[0];
      var managedDevice = DmxInterfaceRepositoryTests.Stub.Create<IManagedDevice>(("get_SystemDevice", device), ("get_LiveDevice", live));
      var interfacesChanged = (EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IManagedDevice>>)recorder.Handlers["IDevicesManager.InterfacesChanged"];
      interfacesChanged(manager, new Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IManagedDevice>(null, new[] { managedDevice }, Torverex.Contracts.Internal.EventArgs.ListAction.Add));
      var functional = Assert.IsType<EthernetModbusTcpInterface>(Assert.Single(repository.Interfaces));

      // The address is cleared in the configuration, then a new one is given.
      tcp.SetAttributeValue(ModbusBusTcpInterface.AttributeIp, null);
      Assert.Null(functional.Host);
      tcp.SetAttributeValue(ModbusBusTcpInterface.AttributeIp, IPAddress.Parse("127.0.0.2"));
      Assert.Equal(IPAddress.Parse("127.0.0.2"), functional.Host);
    }

    [Fact]
    public void SerialModbusMasterGetsItsLiveInterfaceWithTheCoreConfiguration()
    {
      var model = new SystemModel();
      model.RegisterEndpointDeviceType(Torverex.Devices.Interfaces.Serial.Topology.SerialRs485EndpointTypes.SerialModbusDevice);
      ISystemDevice device = model.Create(Torverex.Devices.Interfaces.Serial.Topology.SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
      var manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
      var recorder = (InterfacesSerialRepositoryTests.Recorder)(object)manager;

      // The live endpoint requires the configuration (a debug build ends the process without it).
      using var repository = new ModbusSerialInterfaceRepository(model, manager, new FunctionalInterfaceProvider(),
        Torverex.Tests.ENet.DefaultsProxy.Create<Torverex.Contracts.Internal.ISympholightConfigurationInternal>());
      var added = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)recorder.Handlers["IDevicesManagerInternal.SystemDevicesAdded"];
      added(manager, new ValueEventArgs<ICollection<ISystemDevice>>(new[] { device }));

      object[] call = Assert.Single(recorder.AddedLiveDevices);
      Assert.IsType<LiveModbusSerialInterface>(call[0]);
      Assert.Same(device, call[1]);
    }
  }
}
