using System.Threading;
using Torverex.Base.Timing;
using Xunit;

namespace Torverex.Tests.Base
{
  public class TimerTests
  {
    [Fact]
    public void LinuxTimerTicksUntilStopped()
    {
      using (var timer = new LinuxTimer())
      {
        int ticks = 0;
        timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
        timer.Period = 5;
        Assert.True(timer.Start());
        Thread.Sleep(200);
        timer.Stop();
        int afterStop = Volatile.Read(ref ticks);
        Assert.InRange(afterStop, 5, 60);
        Thread.Sleep(50);
        Assert.Equal(afterStop, Volatile.Read(ref ticks));
        Assert.False(timer.IsRunning);
      }
    }
  }
}
