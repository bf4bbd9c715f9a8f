using System;
using System.Linq;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class SystemModelTests
  {
    private static BusType NewBusType(string name) => new BusType(name, new IBusRoleDescriptor[0], new IAttributeDescriptorBase[0]);

    [Fact]
    public void BussesOfARegisteredTypeAreCreatedNamedFoundAndDeleted()
    {
      var model = new SystemModel();
      var universe = NewBusType("Universe");
      model.RegisterBusType(universe);
      int deleted = 0;
      model.BusDeleted += (s, e) => deleted++;

      var first = model.Create(universe, Guid.NewGuid(), -1, "Universe1");
      var second = model.Create(universe, Guid.NewGuid(), -1, "Universe4");

      Assert.Equal(new[] { first, second }, model.GetBussesByBusType(universe).ToArray());
      Assert.Same(first, model.GetBus(first.ID));
      Assert.Equal("Universe5", model.GetUniqueBusName(universe, "Universe", -1));

      Assert.True(model.Delete(first));
      Assert.Null(model.GetBus(first.ID));
      Assert.Equal(1, deleted);
      Assert.Single(model.Busses);
    }

    [Fact]
    public void DeletingADeviceMakesTheModelDirty()
    {
      var model = new SystemModel();
      var device = model.Create(new SystemDeviceType("Generic", "Generic", "Dimmer", "Dimmer", null, false, new IAttributeDescriptorBase[0]), Guid.NewGuid());
      model.IsDirty = false;

      model.Delete(device);

      Assert.True(model.IsDirty);
    }

    [Fact]
    public void BusTypeIsRegisteredOnlyOnceAndUnregisteredTypesHaveNoNames()
    {
      var model = new SystemModel();
      var universe = NewBusType("Universe");
      model.RegisterBusType(universe);

      Assert.Throws<ArgumentException>(() => model.RegisterBusType(universe));
      Assert.Throws<ArgumentException>(() => model.GetUniqueBusName(NewBusType("Other"), "Other", 1));
    }
  }
}
