using System;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class RdmAttributeTests
  {
    private static RdmStringAttribute NewLabelWithoutValue()
    {
      var model = new RdmRunTimeModel(null);
      var device = new RdmTopologyElement(new RdmModelElementId(Guid.NewGuid(), RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4C, DeviceId = 0x101 }, DateTime.Now, model);
      var element = new RdmElement(DateTime.Now, "DeviceLabel", RdmParameterPriority.Rare, model, device);
      return new RdmStringAttribute("DeviceLabel", model, element, null, DateTime.Now);
    }

    [Fact]
    public void AttributeWithoutValueTakesTheValueSet()
    {
      var label = NewLabelWithoutValue();

      label.Value = "Spot 1";

      Assert.Equal("Spot 1", label.Value);
    }

    [Fact]
    public void RefusedValueOfAnAttributeWithoutValueIsReverted()
    {
      var label = NewLabelWithoutValue();
      label.Value = "Spot 1";

      label.RevertValue();

      Assert.Null(label.Value);
    }
  }
}
