using System;
using System.Reflection;
using License;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.License.Contracts.Internal;
using Xunit;

namespace Torverex.Tests.License
{
  [Collection("IoC")]
  public class LicenseManagerTests
  {
    [Fact]
    public void WithoutDongleTheRegisteredManagerRefusesLicensedOptions()
    {
      IoC.BootstrapApplication();
      try
      {
        ILicenseManager manager = IoC.Get<ILicenseManager>();
        // The web interface gets nothing below the lowest tier, not even an unmarked option.
        Assert.False(manager.HasLicense(LicenseApi.REST, LicenseOptions.RestApi));
        Assert.False(manager.HasLicense(LicenseApi.REST, LicenseOptions.None));
        Assert.False(manager.HasLicense(LicenseApi.Scripting, LicenseOptions.ScriptingProfessional));
        Assert.False(manager.HasLicense(LicenseApi.Scripting, LicenseOptions.ContentManagement));
        // Scripts keep the base features at any level.
        Assert.True(manager.HasLicense(LicenseApi.Scripting, LicenseOptions.NoLicense));
        Assert.False(manager.HasLicense(LicenseApi.Undefined, LicenseOptions.None));

        Assert.Throws<AccessViolationException>(() => manager.CheckMethodLicense(LicenseApi.Scripting, typeof(MarkedApi).GetMethod(nameof(MarkedApi.Professional))));
        Assert.Throws<AccessViolationException>(() => manager.CheckMethodLicense(LicenseApi.Scripting, typeof(ContentApi).GetMethod(nameof(ContentApi.Exchange))));
        manager.CheckMethodLicense(LicenseApi.Scripting, typeof(MarkedApi).GetMethod(nameof(MarkedApi.Unmarked)));
      }
      finally
      {
        IoC.Dispose();
      }
    }

    [Fact]
    public void TiersFollowTheProtectionLevel()
    {
      var protection = new FakeProtectionService { LicenseLevel = LicenseLevel.DemoLicense };
      using var manager = new LicenseManager(protection);
      Assert.False(manager.HasLicense(LicenseApi.Rest, LicenseOptions.Device));

      protection.Raise(LicenseLevel.FullLicense);
      Assert.True(manager.HasLicense(LicenseApi.Rest, LicenseOptions.RestApi));
      Assert.False(manager.HasLicense(LicenseApi.Rest, LicenseOptions.Advanced));

      protection.Raise(LicenseLevel.FullLicenseContentManagementSystem);
      Assert.True(manager.HasLicense(LicenseApi.Rest, LicenseOptions.Advanced));
      Assert.True(manager.HasLicense(LicenseApi.Script, LicenseOptions.ContentManagement));
      Assert.False(manager.HasLicense(LicenseApi.Script, LicenseOptions.ManagementApi));
      // A method marker wins over the class marker: Exchange needs the highest tier, Read does not.
      manager.CheckMethodLicense(LicenseApi.Script, typeof(ContentApi).GetMethod(nameof(ContentApi.Read)));
      Assert.Throws<AccessViolationException>(() => manager.CheckMethodLicense(LicenseApi.Script, typeof(ContentApi).GetMethod(nameof(ContentApi.Exchange))));

      protection.Raise(LicenseLevel.DeveloperLicense);
      Assert.True(manager.HasLicense(LicenseApi.Script, LicenseOptions.ManagementApi));
      manager.CheckMethodLicense(LicenseApi.Script, typeof(ContentApi).GetMethod(nameof(ContentApi.Exchange)));
      // Never for the web interface, whatever the tier.
      Assert.False(manager.HasLicense(LicenseApi.Rest, LicenseOptions.ManagementApi));

      protection.Raise(LicenseLevel.NotLicensed);
      Assert.False(manager.HasLicense(LicenseApi.Rest, LicenseOptions.RestApi));
      Assert.False(manager.HasLicense(LicenseApi.Script, LicenseOptions.Advanced));
    }

    public class MarkedApi
    {
      [LicenseRequirement(LicenseOptions.ScriptingProfessional)]
      public void Professional() { }

      public void Unmarked() { }
    }

    [NYX(LicenseOptions.None)]
    public class ContentApi
    {
      [YLK(LicenseOptions.ManagementApi)]
      public void Exchange() { }

      public void Read() { }
    }

    private sealed class FakeProtectionService : IProtectionService
    {
      public bool IsEnabled { get; set; } = true;
      public LicenseLevel LicenseLevel { get; set; }
      public int DmxCredits => 0;
      public SympholightDongleFeatures Features => SympholightDongleFeatures.None;
      public event EventHandler<ValueChangedEventArgs<LicenseLevel>> CurrentLicenseLevelChanged;
      public event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged { add { } remove { } }
      public event EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> FeaturesChanged { add { } remove { } }

      public void Raise(LicenseLevel level)
      {
        var old = LicenseLevel;
        LicenseLevel = level;
        CurrentLicenseLevelChanged?.Invoke(this, new ValueChangedEventArgs<LicenseLevel>(old, level));
      }
    }
  }
}
