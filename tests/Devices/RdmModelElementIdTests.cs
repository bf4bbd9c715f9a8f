using System;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class RdmModelElementIdTests
  {
    [Fact]
    public void ParentsOfARootDeviceLeadUpToTheWholeTopology()
    {
      var controllerGuid = Guid.NewGuid();
      var device = new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) { PortId = 1, ManufacturerId = 0x1234, DeviceId = 42 };

      RdmModelElementId port = device.GetParentId();
      Assert.Equal(RdmModelElementTarget.Port, port.TargetModelElement);
      Assert.Equal((byte?)1, port.PortId);
      Assert.Equal(new RdmModelElementId(controllerGuid, RdmModelElementTarget.Port) { PortId = 1 }, port);
      Assert.True(port.IsDescendantFrom(device));

      RdmModelElementId controller = port.GetParentId();
      Assert.Equal(RdmModelElementTarget.Controller, controller.TargetModelElement);
      Assert.Equal(new RdmModelElementId(controllerGuid, RdmModelElementTarget.Controller), controller);
      Assert.True(controller.IsDescendantFrom(port));
      Assert.True(controller.IsDescendantFrom(device));

      RdmModelElementId all = controller.GetParentId();
      Assert.Equal(RdmModelElementTarget.All, all.TargetModelElement);
      Assert.True(all.IsDescendantFrom(controller));
      Assert.Throws<ArgumentException>(() => all.GetParentId());

      // A device has nothing below it, and a device of another controller is not below this one.
      Assert.False(device.IsDescendantFrom(port));
      var otherDevice = new RdmModelElementId(Guid.NewGuid(), RdmModelElementTarget.RootDevice) { PortId = 1, ManufacturerId = 0x1234, DeviceId = 42 };
      Assert.False(controller.IsDescendantFrom(otherDevice));
    }

    [Fact]
    public void PortsAndDevicesLieBelowTheControllerAndPortIdsTheModelIsKeyedBy()
    {
      var controllerGuid = Guid.NewGuid();
      var controller = new RdmModelElementId(controllerGuid, RdmModelElementTarget.Controller);
      var port = new RdmModelElementId(controllerGuid, RdmModelElementTarget.Port) { PortId = 1 };
      var device = new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) { PortId = 1, ManufacturerId = 0x1234, DeviceId = 42 };

      Assert.True(controller.IsDescendantFrom(port));
      Assert.True(controller.IsDescendantFrom(device));
      Assert.True(port.IsDescendantFrom(device));
      Assert.False(new RdmModelElementId(controllerGuid, RdmModelElementTarget.Port) { PortId = 2 }.IsDescendantFrom(device));
    }

    [Fact]
    public void IdsWithTheSameFieldsAreEqual()
    {
      var id = new RdmModelElementId(Guid.NewGuid(), RdmModelElementTarget.SubDevice) { PortId = 2, ManufacturerId = 7, DeviceId = 9, SubDeviceIndex = 3 };
      Assert.Equal(id, (RdmModelElementId)id.Clone());
      Assert.NotEqual(id, new RdmModelElementId(id.ControllerGuid, RdmModelElementTarget.SubDevice) { PortId = 2, ManufacturerId = 7, DeviceId = 9, SubDeviceIndex = 4 });
    }

    [Fact]
    public void DevicesWhoseHashesCollideAreNotEqual()
    {
      var controllerGuid = Guid.NewGuid();
      var first = new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4C, DeviceId = 0x101 };
      // One more in the manufacturer id is undone in the hash by 1521134295 more in the device id.
      var second = new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4D, DeviceId = 0x101 + 1521134295u };
      Assert.Equal(first.GetHashCode(), second.GetHashCode());

      Assert.NotEqual(first, second);
    }
  }
}
