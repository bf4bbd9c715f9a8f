using System;
using System.Collections.Generic;
using System.Reflection;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Devices.Interfaces.Serial.Local;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// 025's SerialInterfaceRepository as the devices manager drives it: system devices added to the
  /// show get their live serial port.
  /// </summary>
  public class InterfacesSerialRepositoryTests
  {
    internal interface IManager : IDevicesManager, IDevicesManagerInternal
    {
    }

    /// <summary>Keeps subscribed handlers and AddVirtualLiveDevice calls; answers the rest with defaults.</summary>
    public class Recorder : DispatchProxy
    {
      public readonly Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();
      public readonly List<object[]> AddedLiveDevices = new List<object[]>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        if (targetMethod.Name.StartsWith("add_"))
          Handlers[targetMethod.DeclaringType.Name + "." + targetMethod.Name.Substring(4)] = (Delegate)args[0];
        else if (targetMethod.Name == "AddVirtualLiveDevice")
          AddedLiveDevices.Add(args);
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    [Fact]
    public void LocalSerialPortDeviceAddedToShowGetsItsLiveSerialPortOthersNone()
    {
      var model = new SystemModel();
      model.RegisterEndpointDeviceType(LocalSerialPortType.LocalSerialPort);
      var other = new SystemDeviceType("Other", null, "Device", null, null, false, new IAttributeDescriptorBase[0]);
      model.RegisterEndpointDeviceType(other);
      ISystemDevice port = model.Create(LocalSerialPortType.LocalSerialPort, Guid.NewGuid());
      ISystemDevice notAPort = model.Create(other, Guid.NewGuid());
      IManager manager = DispatchProxy.Create<IManager, Recorder>();
      var recorder = (Recorder)(object)manager;

      using var repository = new SerialInterfaceRepository(model, manager, new FunctionalInterfaceProvider());
      var added = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)recorder.Handlers["IDevicesManagerInternal.SystemDevicesAdded"];
      added(manager, new ValueEventArgs<ICollection<ISystemDevice>>(new[] { port, notAPort }));

      object[] call = Assert.Single(recorder.AddedLiveDevices);
      var livePort = Assert.IsType<LiveSerialPort>(call[0]);
      Assert.Same(port, call[1]);
      Assert.Equal(LiveDeviceType.SerialPort, livePort.DeviceType);
    }
  }
}
