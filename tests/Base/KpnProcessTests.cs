using System;
using System.Collections.Concurrent;
using System.Threading;
using Torverex.Base.Threading;
using Xunit;

namespace Torverex.Tests.Base
{
  public class KpnProcessTests
  {
    private sealed class Collector : KpnProcess
    {
      public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

      public Collector() : base("Collector", ThreadPriority.Normal)
      {
        Input = CreateChannel<string>();
      }

      public KpnChannel<string> Input { get; }

      protected override void Process()
      {
        while (!IsTerminated)
        {
          string item = Receive(Input);
          if (item != null)
          {
            Received.Add(item);
          }
        }
      }
    }

    private sealed class Disposable : IDisposable
    {
      public bool IsDisposed;

      public void Dispose() => IsDisposed = true;
    }

    [Fact]
    public void ProcessReceivesInOrderAndTerminatesWhileWaiting()
    {
      var process = new Collector();
      process.Start();
      process.Input.Send("a");
      process.Input.Send("b");
      Assert.True(process.Received.TryTake(out string first, 2000));
      Assert.True(process.Received.TryTake(out string second, 2000));
      Assert.Equal(("a", "b"), (first, second));

      // The process now blocks in Receive; terminating must end it.
      process.Terminate(true);
      Assert.False(process.IsRunning);
      Assert.True(process.IsTerminated);
    }

    [Fact]
    public void DisposingChannelDisposesWaitingItems()
    {
      var channel = new KpnProcessTestsChannelSource().Create();
      var item = new Disposable();
      channel.Send(item);
      channel.Dispose();
      Assert.True(item.IsDisposed);
      Assert.Throws<ObjectDisposedException>(() => channel.Send(new Disposable()));
    }

    private sealed class KpnProcessTestsChannelSource : KpnProcess
    {
      public KpnProcessTestsChannelSource() : base("Source", ThreadPriority.Normal)
      {
      }

      public KpnChannel<Disposable> Create() => CreateChannel<Disposable>();

      protected override void Process()
      {
      }
    }
  }
}
