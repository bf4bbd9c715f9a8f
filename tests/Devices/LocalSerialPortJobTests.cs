using System;
using System.Linq;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// A local serial port of the show as the devices module joins it: the show's device reaches the
  /// devices manager through the topology observer, the virtual interface handler and the serial
  /// repository give it a live port and a LocalSerialInterface, and the port's settings made in the
  /// show reach that interface.
  /// </summary>
  // the device types take their bus interface types from the IoC container
  [Collection("IoC")]
  public class LocalSerialPortJobTests
  {
    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    [Fact]
    public void PortChosenInTheShowReachesTheInterfaceWhichOpensOnlyListedPorts()
    {
      if (!OperatingSystem.IsLinux())
        return;
      LogRepositories.Ensure("Log");
      IoC.BootstrapApplication();
      using var pty = new PtyPair();
      try
      {
        var model = new SystemModel();
        model.RegisterControllerDeviceType(LocalSerialPortType.LocalSerialPort);
        var target = new InlineTarget();
        var manager = new A.DevicesManager(model, target, DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
        manager.RegisterAdapter(new VirtualInterfaceHandler(manager, (BusInterfaceType)SerialRs232BusInterface.Type, target));
        using var repository = new SerialInterfaceRepository(model, manager, new FunctionalInterfaceProvider());
        repository.RegisterInterfaceFactory(new LocalSerialPortFunctionalInterfaceFactory());
        var observer = new LiveDevicesShowTopologyObserver(model, manager,
          DevicesManagerTests.DefaultProxy.Create<IVideoSourceCaptureDeviceBusInterface>(),
          DevicesManagerTests.DefaultProxy.Create<IVideoSourceNetworkStreamBusInterface>());
        observer.Activate();
        try
        {
          var device = model.Create(LocalSerialPortType.LocalSerialPort, Guid.NewGuid());
          var serial = Assert.IsType<LocalSerialInterface>(Assert.Single(repository.Interfaces));
          Assert.Equal("Serial Port", serial.LivePort.Name);

          var bus = device.FindSoleInterface(SerialRs232BusInterface.Type);
          bus.GetAttribute(SerialBusInterfaceAttributes.AttributePort).Value = pty.SlaveName;
          bus.GetAttribute(SerialBusInterfaceAttributes.AttributeActive).Value = true;

          // The interface takes the port; a pseudo terminal is not among the ports the system
          // lists, so it stays closed.
          Assert.Equal("Serial Port: " + pty.SlaveName, serial.LivePort.Name);
          Assert.DoesNotContain(pty.SlaveName, System.IO.Ports.SerialPort.GetPortNames());
          Assert.False(serial.LivePort.IsOnline);
          Assert.False(serial.SendData(0, new byte[] { 0x41 }));
        }
        finally
        {
          observer.Deactivate();
        }
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
