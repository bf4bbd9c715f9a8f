using System.Diagnostics;
using Autofac;
using Torverex.Base.Timing;
using Torverex.Content.Model;
using Torverex.RenderEngine;
using Torverex.RenderEngine.Core;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// The new engine's render loop of 031 as its module registers it: the modules' frames are
  /// rendered, output and dispatched in turn while it runs (the render-engine service that would
  /// host it is not in the repository; 002 finds it not installed).
  /// </summary>
  public class RenderEngineControlTests
  {
    private sealed class CountingDetail : FrameDetail
    {
    }

    private sealed class CountingModule : IEngineModule
    {
      public int Initialized;
      public int Deinitialized;
      public int Rendered;
      public int Output;
      public int Dispatched;
      public long LastDispatchTime = -1;
      public int Faults;
      public readonly HashSet<FrameState> Frames = new HashSet<FrameState>();

      public string Name => "Counting";

      public void Initialize() => Initialized++;

      public void Deinitialize() => Deinitialized++;

      public FrameDetail CreateFrameDetail() => new CountingDetail();

      // Called on the engine's threads: a fault is counted, not thrown there.
      public void InitializeFrameState(FrameState state)
      {
        if (state.GetDetail<CountingDetail>() == null)
        {
          Interlocked.Increment(ref Faults);
        }
      }

      public void RenderFrame(FrameState state) => Interlocked.Increment(ref Rendered);

      public void RenderOutput(FrameState state) => Interlocked.Increment(ref Output);

      public void DispatchOutput(long absoluteOutputTime, FrameState state)
      {
        if (absoluteOutputTime <= Volatile.Read(ref LastDispatchTime))
        {
          Interlocked.Increment(ref Faults);
        }
        Volatile.Write(ref LastDispatchTime, absoluteOutputTime);
        lock (Frames)
        {
          Frames.Add(state);
        }
        Interlocked.Increment(ref Dispatched);
      }
    }

    /// <summary>The container with the render engine's module and <paramref name="module"/> as its one engine module.</summary>
    private static IContainer BuildContainer(CountingModule module)
    {
      // the repository the control logs to, which the program's log configuration creates
      LogRepositories.Ensure("LoggerRepository");
      var builder = new ContainerBuilder();
      builder.RegisterModule<RenderEngineModule>();
      builder.RegisterInstance(module).As<IEngineModule>();
      builder.RegisterType<ThreadingTimer>().As<Torverex.Base.Timing.ITimer>();
      builder.RegisterInstance(new RuntimeContent());
      return builder.Build();
    }

    [Fact]
    public void RunningEngineRendersAndDispatchesTheFramesOfItsModulesInOrder()
    {
      var module = new CountingModule();
      using IContainer container = BuildContainer(module);
      var engine = container.Resolve<IRenderEngineControl>();
      engine.DesiredFramesPerSecond = 50;

      engine.Start();
      Assert.Equal(EngineState.Running, engine.State);
      var watch = Stopwatch.StartNew();
      while (Volatile.Read(ref module.Dispatched) < 10 && watch.ElapsedMilliseconds < 10000)
      {
        Thread.Sleep(20);
      }
      engine.Stop();

      Assert.True(module.Dispatched >= 10, "frames dispatched: " + module.Dispatched);
      Assert.True(module.Rendered >= module.Output && module.Output >= module.Dispatched);
      Assert.Equal(0, module.Faults);
      Assert.Equal(1, module.Initialized);
      Assert.Equal(1, module.Deinitialized);
      Assert.Equal(EngineState.Stopped, engine.State);
    }

    [Fact]
    public void RestartedEngineCirculatesOnlyTheFramesOfTheNewRun()
    {
      var module = new CountingModule();
      using IContainer container = BuildContainer(module);
      var engine = container.Resolve<IRenderEngineControl>();
      engine.DesiredFramesPerSecond = 50;

      // the first run stops with its frames still in the queues; the second counts what it
      // dispatches
      for (int run = 0, frames = 10; run < 2; run++, frames += 30)
      {
        lock (module.Frames)
        {
          module.Frames.Clear();
        }
        Volatile.Write(ref module.LastDispatchTime, -1);
        engine.Start();
        var watch = Stopwatch.StartNew();
        while (Volatile.Read(ref module.Dispatched) < frames && watch.ElapsedMilliseconds < 10000)
        {
          Thread.Sleep(20);
        }
        engine.Stop();
      }

      Assert.True(module.Dispatched >= 40, "frames dispatched: " + module.Dispatched);
      Assert.Equal(4, module.Frames.Count);
      Assert.Equal(0, module.Faults);
    }
  }
}
