using System;
using System.Collections.Generic;
using System.Reflection;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.AbstractionLayer;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class RdmBroadcastTests
  {
    public class Recorder : DispatchProxy
    {
      public readonly List<object[]> Calls = new();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        Calls.Add(args);
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    private static (RdmControllerWrapper, Recorder) CreateController()
    {
      var accessor = DispatchProxy.Create<IRdmAccessor, Recorder>();
      var model = DispatchProxy.Create<IRdmRuntimeModelAccessor, Recorder>();
      var controller = new RdmControllerWrapper("Controller", Guid.NewGuid(), accessor, model, new List<byte> { 0 });
      return (controller, (Recorder)(object)accessor);
    }

    [Fact]
    public void ManufacturerSpecificPidIsNotBroadcastToAllManufacturers()
    {
      var (controller, accessor) = CreateController();
      // Pids are held byte-swapped: 0x0180 is the manufacturer specific pid 0x8001.
      var command = new RdmCommand { Pid = 0x0180, Payload = new byte[0] };

      Assert.Throws<InvalidOperationException>(() => controller.SendBroadcast(command));
      Assert.Empty(accessor.Calls);

      controller.SendBroadcast(command, 0x453A);
      var target = (IRdmDeviceId)accessor.Calls[0][1];
      Assert.Equal((ushort)0x453A, target.ManufacturerId);
      Assert.Equal(0xFFFFFFFFu, target.DeviceId);
    }

    [Fact]
    public void ManufacturerSpecificPidIsSentToOneRootDevice()
    {
      // Each of the three root device classes guards manufacturer pids on its own.
      var createDevices = new Func<IRdmDeviceId, IRdmAccessor, IRdmRuntimeModelAccessor, IRdmRootDevice>[]
      {
        (id, accessor, model) => new RdmRootDevice(id, accessor, model),
        (id, accessor, model) => new Torverex.Devices.Rdm.Logic.RootDevice(id, accessor, model),
        (id, accessor, model) => new Torverex.Devices.RdmRootDevice(id, accessor, model),
      };
      foreach (var createDevice in createDevices)
      {
        var accessor = DispatchProxy.Create<IRdmAccessor, Recorder>();
        var device = createDevice(new RdmDeviceId { ManufacturerId = 0x453A, DeviceId = 0x101 }, accessor, DispatchProxy.Create<IRdmRuntimeModelAccessor, Recorder>());

        device.Send(new RdmCommand { Pid = 0x0180, Payload = new byte[0] });

        var target = (IRdmDeviceId)((Recorder)(object)accessor).Calls[0][1];
        Assert.Equal((ushort)0x453A, target.ManufacturerId);
        Assert.Equal(0x101u, target.DeviceId);
      }
    }

    [Fact]
    public void StandardPidIsBroadcastToEveryDevice()
    {
      var (controller, accessor) = CreateController();
      controller.SendBroadcast(new RdmCommand { Pid = 0x0010, Payload = new byte[0] });

      var target = (IRdmDeviceId)accessor.Calls[0][1];
      Assert.Equal((ushort)0xFFFF, target.ManufacturerId);
      Assert.Equal(0xFFFFFFFFu, target.DeviceId);
      Assert.Equal(controller.Id, ((IRdmSenderId)accessor.Calls[0][0]).ControllerId);
    }
  }
}
