using Torverex.Base;
using Torverex.Base.Timing;
using ITimer = Torverex.Base.Timing.ITimer;
using Xunit;

namespace Torverex.Tests.Base
{
  [Collection("IoC")]
  public class IoCTests
  {
    [Fact]
    public void BootstrapLoadsModulesAndResolvesPlatformTimer()
    {
      IoC.BootstrapApplication();
      try
      {
        ITimer timer = IoC.Get<ITimer>();
        // WinTimerModule picks the timer by platform.
        Assert.IsType<LinuxTimer>(timer);
        // Modules marked as internal configuration are skipped: the cooperation fallback is
        // LoneWarriors, not NullCooperation.
        Assert.IsType<Torverex.Base.Cooperation.LoneWarriors>(IoC.Get<Torverex.Base.Cooperation.ICooperationServer>());
        Assert.True(IoC.IsTorverexType(typeof(IoC)));
        Assert.False(IoC.IsTorverexType(typeof(string)));
        Assert.False(IoC.IsTorverexType(null));
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
