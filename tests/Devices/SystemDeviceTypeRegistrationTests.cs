using Torverex.Base;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The device types offered to the show, with the OEM-only controller behind the licence level.
  /// </summary>
  [Collection("IoC")]
  public class SystemDeviceTypeRegistrationTests
  {
    [Fact]
    public void ControllerTypesAreRegisteredAndTheOemControllerOnlyAtOemLevel()
    {
      LogRepositories.Ensure("Logger");
      IoC.BootstrapApplication();
      try
      {
        var model = new SystemModel();
        new SystemDeviceTypeRegistration(model, DevicesManagerTests.DefaultProxy.Create<IFixtureDeviceTypeRegistration>())
          .RegisterSystemModelTypes();

        Assert.Contains(SymplNodeTypes.SymplDmx, model.ControllerDeviceTypes);
        Assert.Contains(LegacyENetControllerTypes.ButlerPro, model.ControllerDeviceTypes);
        // no licence here: the level is not OEM, so Eth2Dali is not offered
        Assert.NotEqual(Torverex.Base.Protection.LicenseLevel.OEM, IoC.Get<IDebugger>().LicenseLevel);
        Assert.DoesNotContain(LegacyENetControllerTypes.Eth2Dali, model.ControllerDeviceTypes);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
