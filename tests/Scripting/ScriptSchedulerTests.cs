using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Scheduler;
using Torverex.Sympholight.Scripting.Api;
using Xunit;

namespace Torverex.Tests.Scripting
{
  [Collection("ScriptHost")]
  public class ScriptSchedulerTests
  {
    [Fact]
    public void AScriptJobRegistersRunsItsActionUntilStoppedAndKeepsItsIdentifierUnique()
    {
      string identifier = "job " + Guid.NewGuid();
      int runs = 0;
      bool stopped = false;
      IActionSchedulerJob job = torverex.Scheduler.CreateSchedulerJob(identifier);
      try
      {
        Assert.Same(job, torverex.Scheduler.GetSchedulerJobByIdentifier(identifier));
        Assert.Throws<IdentifierNotUniqueException>(() => torverex.Scheduler.CreateSchedulerJob(identifier));

        job.SchedulerWaitTimeInMilliseconds = 1;
        Assert.Equal(10, job.SchedulerWaitTimeInMilliseconds);
        job.OnScheduling(j => Interlocked.Increment(ref runs));
        job.OnStopping(j => stopped = true);
        job.Start();
        Assert.True(job.IsActive);
        SpinWait.SpinUntil(() => Volatile.Read(ref runs) >= 3, 5000);
        Assert.True(Volatile.Read(ref runs) >= 3);

        job.Stop();
        Assert.False(job.IsActive);
        Assert.True(stopped);
      }
      finally
      {
        job.Dispose();
      }
      Assert.Null(torverex.Scheduler.GetSchedulerJobByIdentifier(identifier));
    }

    [Fact]
    public void AJobWhoseActionThrowsStillWaitsBetweenItsRuns()
    {
      int runs = 0;
      IActionSchedulerJob job = torverex.Scheduler.CreateSchedulerJob("job " + Guid.NewGuid());
      try
      {
        job.SchedulerWaitTimeInMilliseconds = 100;
        job.OnScheduling(j =>
        {
          Interlocked.Increment(ref runs);
          throw new InvalidOperationException("failing action");
        });
        job.Start();
        Thread.Sleep(500);
        job.Stop();
      }
      finally
      {
        job.Dispose();
      }
      // at least 10 ms between runs
      Assert.InRange(Volatile.Read(ref runs), 1, 60);
    }

    [Fact]
    public void GrandmasterOpacityIsKeptWithinZeroToHundred()
    {
      torverex.Grandmaster.Opacity = 150f;
      Assert.Equal(100f, torverex.Grandmaster.Opacity);
      torverex.Grandmaster.Opacity = -5f;
      Assert.Equal(0f, torverex.Grandmaster.Opacity);
      torverex.Grandmaster.Opacity = 42.5f;
      Assert.Equal(42.5f, torverex.Grandmaster.Opacity);
    }
  }
}
