using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.RenderEngine.Core;
using log4net;

namespace Torverex.RenderEngine {
  internal sealed class RenderEngineControl : IRenderEngineControl, IDisposable {
    private readonly Object stateLock = new object();
    private readonly Object outputQueueLock = new object();
    private readonly Object renderQueueLock = new object();
    private readonly Object dispatchQueueLock = new object();
    private readonly Object tickLock = new object();

    private const int FrameCacheSize = 4;
    /// <summary>
    /// Both margins are in microseconds, like the counter values and framePeriod, and are
    /// subtracted from the render lead when choosing a frame's slot.
    /// </summary>
    private const long SchedulingLeadTime = 10000;
    private const long SchedulingSafetyMargin = 10000;
    private readonly IEngineModule[] engineModules;
    private readonly IEngineModuleConfigUpdater[] configUpdaters;
    private readonly ITimer timer;
    private readonly ILog log = LogManager.GetLogger(StringTable.Get(640), StringTable.Get(647));

    private Queue<FrameState> outputQueue = new Queue<FrameState>();
    private Queue<FrameState> renderQueue = new Queue<FrameState>();
    private Queue<FrameState> dispatchQueue = new Queue<FrameState>();
    private readonly RuntimeContent runtimeContent;

    private ManualResetEvent renderSignal = new ManualResetEvent(false);
    private ManualResetEvent dispatchSignal = new ManualResetEvent(false);

    private bool disposed;
    private long renderLeadTime;
    private long nextOutputTime;
    private long pauseTime;
    private long position;
    private long startTime;
    private long framePeriod;
    private int errorCount;
    private float desiredFramesPerSecond;
    private int fpsFrameCount;
    private long fpsMeasureStart;

    private volatile float currentFramesPerSecond;
    private volatile EngineState state;

    private Thread renderThread;
    private Thread outputThread;

    public RenderEngineControl(IEnumerable<IEngineModule> engineModules, IEnumerable<IEngineModuleConfigUpdater> configUpdaters, ITimer timer, RuntimeContent runtimeContent) {
      this.engineModules = engineModules.ToArray();
      this.configUpdaters = configUpdaters.ToArray();
      this.timer = timer;
      this.runtimeContent = runtimeContent;
      this.DesiredFramesPerSecond = 30.0f;
      this.timer.Period = 1;
      this.timer.Tick += OnTimerTick;
    }

    public void Dispose() {
      Dispose(true);
    }
    /// <summary>
    /// Stop joins the worker threads before the signals are disposed, so neither loop can wait on a
    /// disposed event.
    /// </summary>
    private void Dispose(bool disposing) {
      if (!disposed) {
        if (disposing) {
          Stop();
          renderSignal.Dispose();
          dispatchSignal.Dispose();
        }
        disposed = true;
      }
    }

    public float DesiredFramesPerSecond {
      get {
        return this.desiredFramesPerSecond;
      }
      set {
        // The rate is clamped to 1..60 fps, so framePeriod stays between 16666 and 1000000
        // microseconds.
        if (value < 1.0f) {
          value = 1.0f;
        }
        
        if (value > 60.0f) {
          value = 60.0f;
        }

        this.desiredFramesPerSecond = value;
        // The period is in microseconds. For example, 30 fps gives 33333, and the render lead is
        // two periods, 66666.
        this.framePeriod = (long)(1000000.0f / value);
        this.renderLeadTime = this.framePeriod * 2;
      }
    }

    public float CurrentFramesPerSecond {
      get {
        return this.currentFramesPerSecond;
      }
    }

    public long StartTime {
      get {
        return Interlocked.Read(ref this.startTime);
      }
    }

    public long Position {
      get {
        return Interlocked.Read(ref this.position);
      }
    }

    public EngineState State {
      get {
        return this.state;
      }
    }

    public event EventHandler Started;

    public event EventHandler Stopped;

    public event EventHandler Paused;

    public event EventHandler Resumed;

    public event EventHandler RecurringErrorOccurred;

    /// <summary>
    /// Calling Start while paused resumes instead. Calling it while running or stopping does
    /// nothing. All state changes are serialized by stateLock.
    /// </summary>
    public void Start() {
      lock (this.stateLock) {
        switch (this.state) {
          case EngineState.Stopped:
            break;
          case EngineState.Paused:
            Resume();
            return;
          default:
            return;
        }

        IEngineModule[] jm = this.engineModules;
        for (int i = 0; i < jm.Length; i++) {
          jm[i].Initialize();
        }

        // Frame output times are relative to startTime, so it must be set before the first frames
        // are scheduled.
        this.startTime = HighResolutionCounter.MicrosValue;
        this.position = 0;
        this.nextOutputTime = this.framePeriod;
        this.renderLeadTime = this.framePeriod * 2;
        // Only these FrameCacheSize frames ever exist. Each one cycles through render, dispatch,
        // output and the timer tick, and is then rescheduled.
        for (int i = 0; i < FrameCacheSize; i++) {
          ScheduleFrame(CreateFrameState());
        }

        // The timer, set to a period of 1 in the constructor, drives OnTimerTick, which releases
        // frames from outputQueue once they are due.
        this.timer.Start();
        this.state = EngineState.Running;
        this.outputThread = new Thread(OutputLoop) { Name = StringTable.Get(255) };
        this.outputThread.Start();
        this.renderThread = new Thread(RenderLoop) { Name = StringTable.Get(282) };
        this.renderThread.Start();
        this.log.Info(StringTable.Get(309));
        this.Started?.Invoke(this, EventArgs.Empty);
      }
    }

    public void Pause() {
      lock (this.stateLock) {
        if (this.state == EngineState.Running) {
          this.pauseTime = HighResolutionCounter.MicrosValue;
          this.state = EngineState.Paused;
          this.log.Info(StringTable.Get(372));
          this.Paused?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public void Resume() {
      lock (this.stateLock) {
        if (this.state == EngineState.Paused) {
          // Shifting startTime by the paused duration keeps relative output times continuous
          // across the pause.
          this.nextOutputTime = this.position + this.framePeriod;
          this.startTime += HighResolutionCounter.MicrosValue - this.pauseTime;
          this.state = EngineState.Running;
          // Frames queued before the pause still carry old slots, so they are restamped with fresh
          // output times.
          lock (this.renderQueueLock) {
            var waitList = new List<FrameState>(this.renderQueue);
            this.renderQueue.Clear();

            foreach (var ar in waitList) {
              ScheduleFrame(ar);
            }
          }
          this.log.Info(StringTable.Get(433));
          EventHandler val = this.Resumed;
          val?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    
    public void Stop() {
      lock (this.stateLock) {
        if (this.state != EngineState.Stopped) {
          // The Stopping state plus the set signals let both loops wake and return, so the Joins
          // below can complete.
          this.state = EngineState.Stopping;
          this.renderSignal.Set();
          this.dispatchSignal.Set();
          this.renderThread.Join();
          this.outputThread.Join();
          this.renderThread = null;
          this.outputThread = null;
          this.timer.Stop();
          lock (this.tickLock) {
            this.outputQueue.Clear();
            this.renderQueue.Clear();
            this.dispatchQueue.Clear();
          }

          var js = this.engineModules;
          for (int i = 0; i < js.Length; i++) {
            js[i].Deinitialize();
          }

          this.startTime = 0;
          this.position = 0;
          this.currentFramesPerSecond = 0;
          this.state = EngineState.Stopped;
          this.log.Info(StringTable.Get(496));
          this.Stopped?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Aligns the engine to a remote start, making Position the microseconds elapsed locally since
    /// that start.
    /// </summary>
    public void SetSynchronisationStart(long remoteStartPosition) {
      long localPosition = HighResolutionCounter.MicrosValue;

      this.startTime = remoteStartPosition;
      this.position = localPosition - remoteStartPosition;
      this.pauseTime = localPosition;
    }

    /// <summary>
    /// Order matters. Configuration is locked around the entity update, then details are refreshed,
    /// then every module initializes its frame state before any module renders.
    /// </summary>
    private void RenderFrameState(FrameState frame) {
      this.runtimeContent.Cleanup();
      for (int i = 0; i < this.configUpdaters.Length; i++) {
        this.configUpdaters[i].LockConfiguration();
      }

      try {
        for (int i = 0; i < this.configUpdaters.Length; i++) {
          this.configUpdaters[i].UpdateEntities();
        }
      }
      finally {
        for (int i = 0; i < this.configUpdaters.Length; i++) {
          this.configUpdaters[i].UnlockConfiguration();
        }
      }

      frame.UpdateDetails();

      for (int i = 0; i < this.engineModules.Length; i++) {
        this.engineModules[i].InitializeFrameState(frame);
      }

      for (int i = 0; i < this.engineModules.Length; i++) {
        this.engineModules[i].RenderFrame(frame);
      }

      // Position advances only after a frame has fully rendered, so it reports the last rendered
      // output time.
      var val = Interlocked.Exchange(ref this.position, frame.OutputTime);
    }

    private void RenderOutput(FrameState frame) {
      for (int i = 0; i < this.engineModules.Length; i++) {
        this.engineModules[i].RenderOutput(frame);
      }
    }

    private void DispatchOutput(long outputTime, FrameState frame) {
      for (int i = 0; i < this.engineModules.Length; i++) {
        this.engineModules[i].DispatchOutput(outputTime, frame);
      }
    }

    private void ScheduleFrame(FrameState frame) {
      lock (this.renderQueueLock) {
        // num is the elapsed time since start, and the loop bound is the start-relative slot less
        // the margins. Each pass moves to the next slot until the bound exceeds num.
        long num = HighResolutionCounter.MicrosValue - this.startTime;
        long num2 = this.framePeriod;
        while (num > this.nextOutputTime + this.renderLeadTime - SchedulingLeadTime - SchedulingSafetyMargin) {
          this.nextOutputTime += num2;
        }

        frame.OutputTime = this.nextOutputTime;
        this.renderQueue.Enqueue(frame);

        // Each scheduled frame sets the render signal so the render loop can dequeue it.
        var signaled = this.renderSignal.Set();
        this.nextOutputTime += num2;
      }
    }

    private FrameState CreateFrameState() {
      FrameState frameState = new FrameState();

      for (int i = 0; i < this.engineModules.Length; i++) {
        FrameDetail detail = this.engineModules[i].CreateFrameDetail();

        if (detail != null) {
          frameState.SetDetail(detail);
        }
      }

      return frameState;
    }

    private void RenderLoop() {
      try {
        while (this.state != EngineState.Stopped && this.state != EngineState.Stopping) {
          this.renderSignal.WaitOne();
          switch (this.state) {
            case EngineState.Stopped:
            case EngineState.Stopping:
              return;
            case EngineState.Running:
              FrameState frame;
              lock (this.renderQueueLock) {
                if (this.renderQueue.Count == 0) {
                  this.renderSignal.Reset();
                  break;
                }
                frame = this.renderQueue.Dequeue();
              }
              // If less than 20000 microseconds (20 ms) remain before the frame's due time plus
              // the render lead, it is not rendered but rescheduled into a later slot.
              if (frame.OutputTime + this.startTime + this.renderLeadTime - HighResolutionCounter.MicrosValue < 20000) {
                ScheduleFrame(frame);
              }
              else {
                RenderFrameState(frame);
                lock (this.dispatchQueueLock) {
                  this.dispatchQueue.Enqueue(frame);
                }

                this.dispatchSignal.Set();
              }
              break;
          }
        }
      }
      catch (Exception e) {
        this.log.Error(StringTable.Get(555) + e.Message, e);
        RestartAfterError();
      }
    }

    private void OutputLoop() {
      try {
        while (this.state != EngineState.Stopped && this.state != EngineState.Stopping) {
          this.dispatchSignal.WaitOne();
          switch (this.state) {
            case EngineState.Stopped:
            case EngineState.Stopping:
              return;
            case EngineState.Running: {
                FrameState frame;
                lock (this.dispatchQueueLock) {
                  if (this.dispatchQueue.Count == 0) {
                    this.dispatchSignal.Reset();
                    break;
                  }
                  frame = this.dispatchQueue.Dequeue();
                }

                RenderOutput(frame);
                // Modules receive the absolute counter time at which the frame is due, not the
                // start-relative time.
                DispatchOutput(frame.OutputTime + startTime, frame);
                lock (this.outputQueueLock) {
                  this.outputQueue.Enqueue(frame);
                }

                break;
              }
          }
        }
      }
      catch (Exception e) {
        this.log.Error(StringTable.Get(555) + e.Message, e);
        RestartAfterError();
      }
    }

    private void OnTimerTick(Object sender, EventArgs args) {
      long num = HighResolutionCounter.MicrosValue;
      // tickLock keeps overlapping timer ticks from releasing the same frames twice.
      lock (this.tickLock) {
        while (true) {
          FrameState ar;
          long num2;
          lock (this.outputQueueLock) {
            if (this.outputQueue.Count == 0) {
              return;
            }

            ar = this.outputQueue.Peek();
            num2 = ar.OutputTime + startTime;
            // Frames leave the queue in order only when due. The first frame that is not yet due
            // ends this tick.
            if (num >= num2) {
              this.outputQueue.Dequeue();
            }
            else {
              return;
            }
          }

          // A released frame is reused immediately for the next free slot.
          ScheduleFrame(ar);
          if (this.state == EngineState.Running) {
            // After 15 frames the elapsed span covers 15 periods. For example, 500000 microseconds
            // gives 1000000 / 500000 * 15 = 30 fps.
            if (fpsFrameCount == 15) {
              var ba = (num2 - fpsMeasureStart);
              this.currentFramesPerSecond = (float)((1000000.0 / ba) * 15);
              this.fpsFrameCount = 0;
            }

            if (this.fpsFrameCount == 0) {
              this.fpsMeasureStart = num2;
            }
            this.fpsFrameCount++;
          }
          else {
            this.currentFramesPerSecond = 0;
          }
        }
      }
    }

    /// <summary>
    /// The errorCount is never reset here, so from the third error onward the engine stays stopped
    /// and raises RecurringErrorOccurred.
    /// </summary>
    private void RestartAfterError() {
      var ar = Interlocked.Increment(ref this.errorCount);
      // Runs on a new thread because Stop joins the render and output threads, and one of those is
      // the caller.
      new Thread(() => {
        if (ar > 2) {
          Stop();
          log.Fatal(StringTable.Get(674));
          RecurringErrorOccurred?.Invoke(this, EventArgs.Empty);
          return;
        }
        Stop();
        Start();
      }).Start();
    }
  }
}
