using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The run-time model's read access as the web API asks it: the root devices found on the ports
  /// of one controller.
  /// </summary>
  public class RdmRunTimeModelAccessorTests
  {
    [Fact]
    public void RootDevicesOfAControllerAreThoseOnItsPorts()
    {
      var model = new RdmRunTimeModel(null);
      var controllerId = Guid.NewGuid();
      model.RdmAccessor = DmxInterfaceRepositoryTests.Stub.Create<IRdmAccessor>(("GetPortIndicesForController", new List<byte> { 0, 1 }));
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.Controller), DateTime.Now, model));
      foreach (byte port in new byte[] { 0, 1 })
        model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.Port) { PortId = port }, DateTime.Now, model));
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4C, DeviceId = 0x101 }, DateTime.Now, model));
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice) { PortId = 1, ManufacturerId = 0x4A4C, DeviceId = 0x102 }, DateTime.Now, model));
      // a device of another controller is not one of them
      var otherId = Guid.NewGuid();
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(otherId, RdmModelElementTarget.Controller), DateTime.Now, model));
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(otherId, RdmModelElementTarget.Port) { PortId = 0 }, DateTime.Now, model));
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(otherId, RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4C, DeviceId = 0x103 }, DateTime.Now, model));

      var devices = model.GetRootDevices(controllerId);

      Assert.Equal(new uint[] { 0x101, 0x102 }, devices.Select(d => d.DeviceId).OrderBy(d => d));
      Assert.Single(model.GetRootDevices(controllerId, 1));
    }
  }
}
