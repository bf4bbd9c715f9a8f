/*
 * Runs a timed frame pipeline: a fixed pool of frame states moves from scheduling, through a
 * render thread and an output thread, to a finished queue that a timer tick recycles once each
 * frame's output time has passed. Times are microseconds from HighResolutionCounter, kept relative
 * to _start, so a pause only has to shift _start. Start, Pause, Resume and Stop change the state
 * under _stateAccess, and each queue has its own lock. A failure in either worker thread restarts
 * the engine from a separate thread, and the engine gives up after repeated failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.RenderEngine.Core.Rendering;
using log4net;

namespace Torverex.RenderEngine.Core {
  /// <summary>
  /// Implementation of the core render engine.
  /// </summary>
  internal sealed class RenderEngineCore : IRenderEngineControl, IDisposable {
    #region Constants

    /// <summary>
    /// Defines the maximal length of the frame ready for output.
    /// </summary>
    private const int FrameQueueLength = 4;

    /// <summary>
    /// Microseconds kept free before a frame's deadline for the output stage. Together with
    /// MinRenderLatency it forms the 20000 µs margin used when scheduling and when choosing to skip
    /// a frame.
    /// </summary>
    private const long OutputLatency = 10000;

    /// <summary>
    /// Smallest render time in microseconds that a frame must have left, or it is rescheduled
    /// instead of rendered.
    /// </summary>
    private const long MinRenderLatency = 10000;

    #endregion

    #region Instance Variables

    /// <summary>
    /// The render engine modules which are controlled by the core.
    /// </summary>
    private readonly IEngineModule[] _modules;

    /// <summary>
    /// Updaters whose configuration is locked, updated and unlocked at the start of every rendered
    /// frame.
    /// </summary>
    private readonly IEngineModuleConfigUpdater[] _moduleConfigUpdaters;

    /// <summary>
    /// Its Tick recycles finished frames. It runs only between Start and Stop.
    /// </summary>
    private readonly ITimer _updateTimer;

    private readonly RuntimeContent _runtimeContent;

    /// <summary>
    /// This flag is evaluated to determine whether the object has been disposed.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Serializes Start, Pause, Resume and Stop. Stop holds it while joining the worker threads.
    /// </summary>
    private readonly object _stateAccess = new object();

    private readonly object _framesFinishedAccess = new object();

    private readonly object _framesReadyToRenderAccess = new object();

    private readonly object _framesReadyForOutputAccess = new object();

    /// <summary>
    /// Keeps overlapping timer ticks from recycling frames at the same time.
    /// </summary>
    private readonly object _timerExecutionLock = new object();

    private readonly ILog _log = LogManager.GetLogger("Log", "Render Engine");

    private readonly Queue<FrameState> _framesFinished = new Queue<FrameState>();

    private readonly Queue<FrameState> _framesReadyToRender = new Queue<FrameState>();

    private readonly Queue<FrameState> _framesReadyForOutput = new Queue<FrameState>();

    private readonly ManualResetEvent _framesReadyToRenderEvent = new ManualResetEvent(false);

    private readonly ManualResetEvent _framesReadyForOutputEvent = new ManualResetEvent(false);

    /// <summary>
    /// Deadline offset added to a frame's OutputTime. It is two update intervals, for example 66666
    /// µs at 30 fps.
    /// </summary>
    private long _targetLatency;

    /// <summary>
    /// Output time of the next schedule slot, relative to _start.
    /// </summary>
    private long _nextUpdate;

    /// <summary>
    /// Absolute counter value when the pause began. Resume uses it to shift _start by the paused
    /// span.
    /// </summary>
    private long _pauseStart;

    /// <summary>
    /// OutputTime of the most recently rendered frame, relative to _start.
    /// </summary>
    private long _position;

    /// <summary>
    /// Absolute counter value that all frame output times are measured from.
    /// </summary>
    private long _start;

    private long _currentUpdateInterval;

    /// <summary>
    /// Counts worker-thread failures. Stop and Start do not reset it.
    /// </summary>
    private int _engineFailures;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Standard constructor.
    /// </summary>
    public RenderEngineCore (
      IEnumerable<IEngineModule> engineModules,
      IEnumerable<IEngineModuleConfigUpdater> configUpdaters,
      ITimer updateTimer,
      RuntimeContent runtimeContent) {

      _modules = engineModules.ToArray();
      _moduleConfigUpdaters = configUpdaters.ToArray();
      _updateTimer = updateTimer;
      _runtimeContent = runtimeContent;
      // Goes through the property setter so that _currentUpdateInterval and _targetLatency are set
      // before any start.
      DesiredFramesPerSecond = 30;

      // The Tick handler drains every frame that is due, so a short period keeps recycling close
      // to each frame's output time.
      _updateTimer.Period = 1;
      _updateTimer.Tick += HandleTimerTick;
    }

    /// <summary>
    /// This is called before the object which has been instantiated using the standard
    /// does not have any external references anymore.
    /// </summary>
    public void Dispose() {
      // Stops the threads before the wait handles they block on are disposed. A repeated call does
      // nothing because of _isDisposed.
      Dispose(true);
    }

    private void Dispose(bool disposing) {
      if (!_isDisposed) {
        if (disposing) {
          Stop();
          _framesReadyToRenderEvent.Dispose();
          _framesReadyForOutputEvent.Dispose();
        }
        _isDisposed = true;
      }
    }

    #endregion

    #region Instance Properties

    private float _desiredFramesPerSecond;
    public float DesiredFramesPerSecond {
      get { return _desiredFramesPerSecond; }
      set {
        // The value is clamped to 1–60. For example, 30 gives an interval of 1e6/30 = 33333 µs and
        // a latency of 66666 µs.
        if (value < 1) {
          value = 1;
        }
        if (value > 60) {
          value = 60;
        }
        _desiredFramesPerSecond = value;
        _currentUpdateInterval = (long) (1e6f / value);
        _targetLatency = 2 * _currentUpdateInterval;
      }
    }


    private int _fpsCount;
    private long _fpsStart;
    /// <summary>
    /// Recomputed by HandleTimerTick on the timer thread and read without locks.
    /// </summary>
    private volatile float _currentFramesPerSecond;
    public float CurrentFramesPerSecond {
      get {
        return _currentFramesPerSecond;
      }
    }

    public long StartTime {
      // Interlocked.Read keeps the 64-bit read atomic on 32-bit platforms.
      get { return Interlocked.Read(ref _start); }
    }

    public long Position {
      get { return Interlocked.Read(ref _position); }
    }

    private volatile EngineState _state;
    public EngineState State {
      get { return _state; }
    }

    #endregion

    #region Events

    public event EventHandler Started;

    public event EventHandler Stopped;

    public event EventHandler Paused;

    public event EventHandler Resumed;

    public event EventHandler RecurringErrorOccurred;

    #endregion

    #region Instance Methods

    /// <summary>
    /// From Stopped it starts a full engine. From Paused it resumes. In Running or Stopping it does
    /// nothing.
    /// </summary>
    public void Start() {
      lock (_stateAccess) {
        switch (_state) {
          case EngineState.Stopped:
            foreach (IEngineModule module in _modules) {
              module.Initialize();
            }
            _start = HighResolutionCounter.Microseconds;
            _position = 0;
            // The first slot is one interval after start. At 30 fps the four pooled frames get
            // output times of about 33333, 66666, 99999 and 133332 µs.
            _nextUpdate = _currentUpdateInterval;
            _targetLatency = 2 * _currentUpdateInterval;

            lock (_framesFinishedAccess) {
              _framesFinished.Clear();
            }
            lock (_framesReadyToRenderAccess) {
              _framesReadyToRender.Clear();
            }
            lock (_framesReadyForOutputAccess) {
              _framesReadyForOutput.Clear();
            }
            for (int i = 0; i < FrameQueueLength; i++) {
              GiveBackFrameState(CreateFrameState());
            }

            _updateTimer.Start();
            // It must be Running before the threads start, because their loops exit at once while
            // the state is Stopped.
            _state = EngineState.Running;
            _outputThread = new Thread(OutputThreadProc) { Name = "Output Thread" };
            _outputThread.Start();
            _renderThread = new Thread(RenderThreadProc) { Name = "Render Thread" };
            _renderThread.Start();

            _log.Info("Render engine has been started.");
            Started?.Invoke(this, EventArgs.Empty);
            break;
          case EngineState.Paused:
            Resume();
            break;
        }
      }
    }

    public void Pause() {
      lock (_stateAccess) {
        if (_state != EngineState.Running) {
          return;
        }
        _pauseStart = HighResolutionCounter.Microseconds;
        _state = EngineState.Paused;
        _log.Info("Render engine has been paused.");
        Paused?.Invoke(this, EventArgs.Empty);
      }
    }

    public void Resume() {
      lock (_stateAccess) {
        if (_state != EngineState.Paused) {
          return;
        }
        // Scheduling continues one interval after the last rendered frame rather than at slots
        // that passed during the pause.
        _nextUpdate = _position + _currentUpdateInterval;
        // Moving _start forward by the paused span makes relative time continue as if no pause
        // happened.
        _start += HighResolutionCounter.Microseconds - _pauseStart;
        _state = EngineState.Running;
        lock (_framesReadyToRenderAccess) {
          // Frames still waiting to render hold output times from before the pause, so they are
          // rescheduled.
          List<FrameState> frameStates = new List<FrameState>(_framesReadyToRender);
          _framesReadyToRender.Clear();
          foreach (FrameState frameState in frameStates) {
            GiveBackFrameState(frameState);
          }
        }
        _log.Info("Render engine has been resumed.");
        Resumed?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// State becomes Stopping first, so that woken workers return instead of processing more
    /// frames.
    /// </summary>
    public void Stop() {
      lock (_stateAccess) {
        if (_state == EngineState.Stopped) {
          return;
        }
        _state = EngineState.Stopping;
        _updateTimer.Stop();
        // Setting the event inside the queue lock keeps a worker that read Running just before the
        // change from resetting it after this Set, which would leave the worker waiting forever.
        lock (_framesReadyToRenderAccess) {
          _framesReadyToRenderEvent.Set();
        }
        lock (_framesReadyForOutputAccess) {
          _framesReadyForOutputEvent.Set();
        }
        // Both joins finish before modules are deinitialized, so no module call overlaps with
        // Deinitialize.
        _renderThread.Join();
        _outputThread.Join();
        _renderThread = null;
        _outputThread = null;
        foreach (IEngineModule module in _modules) {
          module.Deinitialize();
        }
        _start = 0;
        _position = 0;
        _currentFramesPerSecond = 0;
        _state = EngineState.Stopped;
        _log.Info("Core engine has been stopped.");
        Stopped?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Aligns the time base with an externally supplied start value and sets the position to the
    /// time elapsed since then. _pauseStart becomes now, so a following Resume shifts _start only
    /// by time passed after this call.
    /// </summary>
    public void SetSynchronisationStart(long remoteStartPosition) {
      long currentTime = HighResolutionCounter.Microseconds;
      _start = remoteStartPosition;
      _position = currentTime - remoteStartPosition;
      _pauseStart = currentTime;

    }

    private void RenderFrame(FrameState frameState) {
      _runtimeContent.Cleanup();
      // Every updater is locked before any entities update, and all are unlocked only afterwards,
      // so the updates run against one consistent set of configurations.
      foreach (IEngineModuleConfigUpdater updater in _moduleConfigUpdaters) {
        updater.LockConfiguration();
      }
      foreach (IEngineModuleConfigUpdater updater in _moduleConfigUpdaters) {
        updater.UpdateEntities();
      }

      foreach (IEngineModuleConfigUpdater updater in _moduleConfigUpdaters) {
        updater.UnlockConfiguration();
      }

      frameState.UpdateDetails();
      // Every module prepares the frame state before any module renders it.
      foreach (IEngineModule module in _modules) {
        module.InitializeFrameState(frameState);
      }
      foreach (IEngineModule module in _modules) {
        module.RenderFrame(frameState);
      }
      // Exchange pairs with the Interlocked.Read in Position.
      Interlocked.Exchange(ref _position, frameState.OutputTime);
    }

    private void RenderOutput(FrameState state) {
      foreach (IEngineModule module in _modules) {
        module.RenderOutput(state);
      }
    }

    private void DispatchOutput(long timeStamp, FrameState state) {
      foreach (IEngineModule module in _modules) {
        module.DispatchOutput(timeStamp, state);
      }
    }


    /// <summary>
    /// Assigns the earliest slot that still leaves the 20000 µs margin before its deadline, then
    /// queues the frame for rendering. Example at 30 fps: relative time 100000 with _nextUpdate
    /// 33333 gives 33333+66666−20000 = 79999, which is too late. The next slot, 66666, gives
    /// 113332, so the frame gets 66666 and _nextUpdate becomes 99999.
    /// </summary>
    private void GiveBackFrameState(FrameState frameState) {
      long currentTime = HighResolutionCounter.Microseconds - _start;
      long updateInterval = _currentUpdateInterval;
      while (currentTime > _nextUpdate + _targetLatency - OutputLatency - MinRenderLatency) {
        _nextUpdate += updateInterval;
      }
      frameState.OutputTime = _nextUpdate;
      lock (_framesReadyToRenderAccess) {
        _framesReadyToRender.Enqueue(frameState);
      }
      _framesReadyToRenderEvent.Set();
      _nextUpdate += updateInterval;
    }

    private FrameState CreateFrameState() {
      FrameState frameState = new FrameState();
      foreach (IEngineModule module in _modules) {
        FrameDetail detail = module.CreateFrameDetail();
        // Modules that return null add no detail to the frame.
        if (detail != null) {
          frameState.SetDetail(detail);
        }
      }
      return frameState;
    }

    private Thread _renderThread;
    private void RenderThreadProc() {
      try {
        while (_state != EngineState.Stopped) {
          // Stop also sets this event, which wakes the thread so it sees Stopping and returns.
          _framesReadyToRenderEvent.WaitOne();
          switch (_state) {
            case EngineState.Paused:
              break;
            case EngineState.Stopped:
            case EngineState.Stopping:
              return;
            default:
              FrameState frameState;
              lock (_framesReadyToRenderAccess) {
                // The event is reset only while Running and only inside the lock, so a concurrent
                // Enqueue followed by Set cannot be lost.
                if (_framesReadyToRender.Count == 0) {
                  if (_state == EngineState.Running) {
                    _framesReadyToRenderEvent.Reset();
                  }
                  continue;
                }
                frameState = _framesReadyToRender.Dequeue();
              }
              // The same margin test as GiveBackFrameState. If less than 20000 µs remain before
              // OutputTime + _start + _targetLatency, the frame goes back for a later slot instead
              // of being rendered late.
              if (frameState.OutputTime + _start + _targetLatency - HighResolutionCounter.Microseconds < OutputLatency + MinRenderLatency) {
                GiveBackFrameState(frameState);
              } else {
                RenderFrame(frameState);
                lock (_framesReadyForOutputAccess) {
                  _framesReadyForOutput.Enqueue(frameState);
                }
                _framesReadyForOutputEvent.Set();
              }
              break;
          }
        }
      } catch (Exception e) {
        _log.Error($"Engine Render thread has stopped working: {e.Message}", e);
        NotifyFailed();
      }
    }

    private Thread _outputThread;
    private void OutputThreadProc() {
      try {
        while (_state != EngineState.Stopped) {
          _framesReadyForOutputEvent.WaitOne();
          switch (_state) {
            case EngineState.Paused:
              break;
            case EngineState.Stopped:
            case EngineState.Stopping:
              return;
            default:
              FrameState frameState;
              lock (_framesReadyForOutputAccess) {
                if (_framesReadyForOutput.Count == 0) {
                  if (_state == EngineState.Running) {
                    _framesReadyForOutputEvent.Reset();
                  }
                  continue;
                }
                frameState = _framesReadyForOutput.Dequeue();
              }
              RenderOutput(frameState);
              // Modules receive the absolute counter time for the frame, not the relative
              // OutputTime.
              DispatchOutput(frameState.OutputTime + _start, frameState);
              lock (_framesFinishedAccess) {
                _framesFinished.Enqueue(frameState);
              }
              break;
          }
        }
      } catch (Exception e) {
        _log.Error($"Engine Render thread has stopped working: {e.Message}", e);
        NotifyFailed();
      }
    }

    /// <summary>
    /// Uses a single timestamp and recycles finished frames in FIFO order until it reaches one
    /// whose output time has not come yet.
    /// </summary>
    private void HandleTimerTick(object sender, EventArgs e) {
      long timestamp = HighResolutionCounter.Microseconds;
      lock (_timerExecutionLock) {
        while (true) {
          FrameState frame;
          long absTime;
          lock (_framesFinishedAccess) {
            if (_framesFinished.Count == 0)
              return;
            frame = _framesFinished.Peek();
            absTime = frame.OutputTime + _start;
            if (timestamp < absTime)
              break;
            _framesFinished.Dequeue();
          }
          GiveBackFrameState(frame);
          if (_state == EngineState.Running) {
            // Every 15 recycled frames the rate is measured over the span from the first frame of
            // the window. For example, 15 intervals of 33333 µs give 1e6 / 500000 × 15 = 30 fps.
            if (_fpsCount == 15) {
              long elapsed = absTime - _fpsStart;
              _currentFramesPerSecond = (float)(1e6 / elapsed * 15d);
              _fpsCount = 0;
            }
            if (_fpsCount == 0) {
              _fpsStart = absTime;
            }
            _fpsCount++;
          } else {
            _currentFramesPerSecond = 0;
          }
        }
      }
    }

    /// <summary>
    /// The handling runs on a new thread because Stop joins the render and output threads, and the
    /// failing worker is one of them. The first two failures restart the engine, and the third
    /// stops it and raises RecurringErrorOccurred.
    /// </summary>
    private void NotifyFailed() {
      int failures = Interlocked.Increment(ref _engineFailures);
      new Thread(() => {
        if (failures > 2) {
          Stop();
          _log.Fatal("The engine has failed multiple times for this project and has been terminated.");
          RecurringErrorOccurred?.Invoke(this, EventArgs.Empty);  
        } else {
          Stop();
          Start();
        }
      }).Start();
    }

    #endregion
  }
}
