using Torverex.Base;
using Torverex.Base.Protection;
using Xunit;

namespace Torverex.Tests.Base
{
  [Collection("IoC")]
  public class LicenseTests
  {
    [Fact]
    public void WithoutDongleBothStacksStayUnlicensed()
    {
      IoC.BootstrapApplication();
      try
      {
        // Dongle stack: the shared licence holds nothing and the PIC dongle is not found, which
        // the manager counts as demo level with no credits.
        EY dongles = IoC.Get<EY>();
        Assert.Equal(LicenseLevel.DemoLicense, dongles.CheckLicense(out int dmxCredits));
        Assert.Equal(0, dmxCredits);
        Assert.True(dongles.LicenseLevel < LicenseLevel.FullLicense);
        Assert.Equal(0, dongles.DmxCredits);
        Assert.Equal(SympholightDongleFeatures.None, dongles.SympholightDongleFeatures);

        // Service stack: nothing shared gives the demo level; disabling drops it to NotLicensed.
        IProtectionService service = IoC.Get<IProtectionService>();
        Assert.Equal(LicenseLevel.DemoLicense, service.LicenseLevel);
        Assert.Equal(0, service.DmxCredits);
        service.IsEnabled = false;
        Assert.Equal(LicenseLevel.NotLicensed, service.LicenseLevel);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
