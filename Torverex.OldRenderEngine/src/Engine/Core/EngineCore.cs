/*
 * Runs a fixed-interval rendering pipeline timed in HighResolutionCounter microseconds. Modules
 * are registered while the engine is halted. Start initializes them, fixes the start time and
 * latency, creates a render thread whose output channel feeds the output thread, and primes ten
 * stage states. QueueStageState stamps each state with an output showtime and sends it to the
 * render thread; the output thread has the modules render and dispatch it, then hands it back
 * through QueueStageState once its clock time has passed, so the same states keep cycling. Clock
 * time is showtime plus m_fStartTime, which Resume shifts by the paused span, and worker failures
 * go through ThreadErrorHandling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Torverex.Base;
using Torverex.Base.Threading;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Engine.Core
{
    /// <summary>
    /// The core of the rendering engine.
    /// </summary>
    public class EngineCore : IEngineCoreInternal, IDisposable
    {
        #region Configurable settings

        /// <summary>
        /// The engine FPS which will be used if no value is specified otherwise.
        /// </summary>
        public static byte FallbackMaximumEngineFps;

        /// <summary>
        /// The engine FPS which will be used if no value is specified otherwise.
        /// </summary>
        public static byte FallbackDefaultEngineFps;

        /// <summary>
        /// Assures that rendering is performed with no framerate higher. 
        /// </summary>
        public static long FallbackMinimumUpdateInterval;

        #endregion

        #region Runtime configurable settings

        /// <summary>
        /// Counter time in microseconds that showtime zero maps to; set by Start and
        /// SetSynchronisationStart, moved forward by Resume, reset to 0 by Stop, and read
        /// atomically through StartTime.
        /// </summary>
        private long m_fStartTime;
        private long m_updateInterval;
        private long m_minimumUpdateInterval;
        private long m_targetLatency;
        /// <summary>
        /// Showtime of the next free calculation slot; QueueStageState advances it by one update
        /// interval per queued state and skips slots that can no longer be rendered in time.
        /// </summary>
        private long m_nextCalculation;
        private byte m_maximumEngineFps;
        private byte m_defaultEngineFps;

        /// <summary>
        /// Specifies the delay between the beginning of the computation and the actual output.
        /// Computation will be one frame ahead of this value,
        /// so output delay won't be the same as computation delay. 
        /// Make sure that this value is integer multiple of the update interval.
        /// </summary>
        public long TargetLatency
        {
            get { return m_targetLatency; }
            // Start sets this to eight update intervals, e.g. 8 × 16666 = 133328 µs at the default
            // interval.
            private set { m_targetLatency = value; }
        }

        #endregion

        #region Engine computation thread members

        /// <summary>
        /// Counter time at which Pause or SetSynchronisationStart was called; Resume adds the span
        /// since then to m_fStartTime.
        /// </summary>
        private long m_fPaused;
        /// <summary>
        /// Showtime of the most recently processed stage state, published with Interlocked.Exchange
        /// by ProcessStageState and read through Position.
        /// </summary>
        private long m_fPosition;
        private OutputThread m_thdOutput;
        private RenderThread m_thdUpdate;
        /// <summary>
        /// Error count shared by all ThreadErrorHandling calls; incremented atomically, and reset
        /// to zero only after a recurring error while UnloadShowOnError is set.
        /// </summary>
        private int m_iErrCount;
        /// <summary>
        /// Modules in registration order, which is the order every per-frame and lifecycle call
        /// uses; changed only while the engine is halted.
        /// </summary>
        private readonly List<IEngineModule> m_arrModules = new List<IEngineModule>();
        private readonly object m_mtxEngine = new object();
        private readonly ILog m_logger = LogManager.GetLogger("Torverex.OldRenderEngine.Engine.EngineCore");
        private readonly TaskPool m_taskPool = new TaskPool();
        /// <summary>
        /// Volatile so State can be read from any thread without taking m_mtxEngine; every
        /// transition is written by Start, Stop, Pause or Resume under that lock.
        /// </summary>
        private volatile EngineState m_eState = EngineState.Halted;

        public TaskPool Pool
        {
            get { return m_taskPool; }
        }

        /// <summary>
        /// Resolved from the IoC container when the engine is constructed; ProcessStageState cleans
        /// it up before each state is computed.
        /// </summary>
        private readonly RuntimeContent m_runtimeContent = IoC.Get<RuntimeContent>();

        public RuntimeContent RuntimeContent
        {
            get { return m_runtimeContent; }
        }

        private readonly ModuleConfigUpdateCoordinator m_updateCoordinator = new ModuleConfigUpdateCoordinator();

        public ModuleConfigUpdateCoordinator ModuleUpdateCoordinator
        {
            get { return m_updateCoordinator; }
        }

        private bool m_unloadShowOnError = true;

        /// <summary>
        /// Latency through output driver (i. e. driver stack) in microseconds.
        /// </summary>
        public long OutputLatency
        {
            // Fixed 10000 µs; together with the 10000 µs MinRenderLatency it is subtracted from
            // the output time to get the latest render start.
            get { return 10000; }
        }

        /// <summary>
        /// Minimally needed time for rendering a single frame.
        /// </summary>
        public long MinRenderLatency
        {
            get { return 10000; }
        }

        /// <summary>
        /// Gets or sets the engine FPS which will be used if no values is specified otherwise.
        /// </summary>
        public byte DefaultEngineFps
        {
            get { return m_defaultEngineFps; }
            set { m_defaultEngineFps = value; }
        }

        /// <summary>
        /// Gets or sets the maximum FPS the engine will use.
        /// </summary>
        public byte MaximumEngineFps
        {
            get { return m_maximumEngineFps; }
            set { m_maximumEngineFps = value; }
        }

        /// <summary>
        /// Gets or sets the engine's maximum framerate.
        /// </summary>
        public long MinimumUpdateInterval
        {
            get { return m_minimumUpdateInterval; }
            set { m_minimumUpdateInterval = value; }
        }

        /// <summary>
        /// Gets or the interval between processes updates in microseconds.
        /// </summary>
        public long UpdateInterval
        {
            get { return m_updateInterval; }
            set
            {
                // Clamps to [MinimumUpdateInterval, 1000000] µs: with the default minimum of
                // 16666, a value of 5000 becomes 16666 and 2000000 becomes 1000000. The upper
                // clamp is applied last, so it wins if the minimum was set above one second.
                if (value < MinimumUpdateInterval)
                {
                    value = MinimumUpdateInterval;
                }

                if (value > (long) 1e6)
                {
                    value = (long) 1e6;
                }

                // QueueStageState reads this field on every call, so new slot spacing applies from
                // the next queued state, while TargetLatency is derived from it only at the next
                // Start.
                m_updateInterval = value;
            }
        }

        /// <summary>
        /// Indicates whether the currently active show should be unloaded if
        /// it throws an exception. If not active, engine core completetly
        /// shuts down in consequence of a critical exception.
        /// </summary>
        public bool UnloadShowOnError
        {
            get { return m_unloadShowOnError; }
            set { m_unloadShowOnError = value; }
        }

        /// <summary>
        /// Reports when the rendering engine was synchronized last time.
        /// </summary>
        public long StartTime
        {
            get { return Interlocked.Read(ref m_fStartTime); }
        }

        /// <summary>
        /// Reports the current position where the rendering engine is synchronized to.
        /// </summary>
        public long Position
        {
            get { return Interlocked.Read(ref m_fPosition); }
        }

        /// <summary>
        /// Reports the current output FPS rate.
        /// </summary>
        public float Fps
        {
            get
            {
                // Reports 0 while no output thread exists, that is before Start and after Stop.
                return null == m_thdOutput
                           ? 0
                           : m_thdOutput.Fps;
            }
        }

        /// <summary>
        /// Indicates the current state the rendering engine itself is in.
        /// </summary>
        public EngineState State
        {
            get { return m_eState; }
        }

        /// <summary>
        /// Stops the engine on the first Dispose; later calls do nothing because of the isDisposed
        /// flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    Stop();
                }

                isDisposed = true;
            }
        }

        #endregion

        #region Constructors & Destructors

        public EngineCore()
        {
            // MinimumUpdateInterval is derived from the maximum rate with integer division:
            // 1000000 / 60 = 16666 µs.
            MaximumEngineFps = 60;
            DefaultEngineFps = 30;
            MinimumUpdateInterval = 1000000 / MaximumEngineFps;
            // Written to the field directly rather than through the clamping setter; 16666 µs
            // matches the 60 fps minimum, not DefaultEngineFps.
            m_updateInterval = 16666;
        }

        #region IDisposable Members

        private bool isDisposed;

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #endregion

        #region Implementation of IEngineCoreInternal

        #region Events

        private EventHandler m_onInitialized;

        public event EventHandler Initialized
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onInitialized = m_onInitialized;
                EventHandler newOnInitialized;
                // Compare-and-swap retry: the combined delegate is stored only if m_onInitialized
                // still holds the value it was built from; if another thread changed it meanwhile,
                // CompareExchange returns that newer value and the loop rebuilds from it.
                do
                {
                    newOnInitialized = onInitialized;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnInitialized, value);
                    onInitialized = Interlocked.CompareExchange(ref m_onInitialized, newValue,
                                                                newOnInitialized);
                } while (onInitialized != newOnInitialized);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onInitialized = m_onInitialized;
                EventHandler newOnInitialized;
                // Same retry loop for removal; Delegate.Remove returns the list unchanged when the
                // handler is not subscribed, so the loop then ends after one pass unless another
                // thread interferes.
                do
                {
                    newOnInitialized = onInitialized;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnInitialized, value);
                    onInitialized = Interlocked.CompareExchange(ref m_onInitialized, newValue,
                                                                newOnInitialized);
                } while (onInitialized != newOnInitialized);
            }
        }

        private EventHandler m_onStarted;

        public event EventHandler Started
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onStarted = m_onStarted;
                EventHandler newOnStarted;
                // Started, Stopped, Paused, Resumed, Failed and RecurringErrorOccurred use the
                // same compare-and-swap add and remove loops as Initialized, each on its own
                // delegate field.
                do
                {
                    newOnStarted = onStarted;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnStarted, value);
                    onStarted = Interlocked.CompareExchange(ref m_onStarted, newValue,
                                                            newOnStarted);
                } while (onStarted != newOnStarted);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onStarted = m_onStarted;
                EventHandler newOnStarted;
                do
                {
                    newOnStarted = onStarted;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnStarted, value);
                    onStarted = Interlocked.CompareExchange(ref m_onStarted, newValue,
                                                            newOnStarted);
                } while (onStarted != newOnStarted);
            }
        }

        private EventHandler m_onStopped;

        public event EventHandler Stopped
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onStopped = m_onStopped;
                EventHandler newOnStopped;
                do
                {
                    newOnStopped = onStopped;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnStopped, value);
                    onStopped = Interlocked.CompareExchange(ref m_onStopped, newValue, newOnStopped);
                } while (onStopped != newOnStopped);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onStopped = m_onStopped;
                EventHandler newOnStopped;
                do
                {
                    newOnStopped = onStopped;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnStopped, value);
                    onStopped = Interlocked.CompareExchange(ref m_onStopped, newValue, newOnStopped);
                } while (onStopped != newOnStopped);
            }
        }

        private EventHandler m_onPaused;

        public event EventHandler Paused
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onPaused = m_onPaused;
                EventHandler newOnPaused;
                do
                {
                    newOnPaused = onPaused;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnPaused, value);
                    onPaused = Interlocked.CompareExchange(ref m_onPaused, newValue, newOnPaused);
                } while (onPaused != newOnPaused);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onPaused = m_onPaused;
                EventHandler newOnPaused;
                do
                {
                    newOnPaused = onPaused;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnPaused, value);
                    onPaused = Interlocked.CompareExchange(ref m_onPaused, newValue, newOnPaused);
                } while (onPaused != newOnPaused);
            }
        }

        private EventHandler m_onResumed;

        public event EventHandler Resumed
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onResumed = m_onResumed;
                EventHandler newOnResumed;
                do
                {
                    newOnResumed = onResumed;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnResumed, value);
                    onResumed = Interlocked.CompareExchange(ref m_onResumed, newValue, newOnResumed);
                } while (onResumed != newOnResumed);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onResumed = m_onResumed;
                EventHandler newOnResumed;
                do
                {
                    newOnResumed = onResumed;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnResumed, value);
                    onResumed = Interlocked.CompareExchange(ref m_onResumed, newValue, newOnResumed);
                } while (onResumed != newOnResumed);
            }
        }

        private EventHandler m_onFailed;

        public event EventHandler Failed
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onFailed = m_onFailed;
                EventHandler newOnFailed;
                do
                {
                    newOnFailed = onFailed;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnFailed, value);
                    onFailed = Interlocked.CompareExchange(ref m_onFailed, newValue, newOnFailed);
                } while (onFailed != newOnFailed);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onFailed = m_onFailed;
                EventHandler newOnFailed;
                do
                {
                    newOnFailed = onFailed;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnFailed, value);
                    onFailed = Interlocked.CompareExchange(ref m_onFailed, newValue, newOnFailed);
                } while (onFailed != newOnFailed);
            }
        }

        private EventHandler m_onRecurringError;

        public event EventHandler RecurringErrorOccurred
        {
            add
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onRecurringError = m_onRecurringError;
                EventHandler newOnRecurringError;
                do
                {
                    newOnRecurringError = onRecurringError;
                    EventHandler newValue = (EventHandler) Delegate.Combine(newOnRecurringError, value);
                    onRecurringError = Interlocked.CompareExchange(ref m_onRecurringError, newValue,
                                                                   newOnRecurringError);
                } while (onRecurringError != newOnRecurringError);
            }
            remove
            {
                // Why thread safe? Cheaper, no performance penalty and reliable
                EventHandler onRecurringError = m_onRecurringError;
                EventHandler newOnRecurringError;
                do
                {
                    newOnRecurringError = onRecurringError;
                    EventHandler newValue = (EventHandler) Delegate.Remove(newOnRecurringError, value);
                    onRecurringError = Interlocked.CompareExchange(ref m_onRecurringError, newValue,
                                                                   newOnRecurringError);
                } while (onRecurringError != newOnRecurringError);
            }
        }

        #endregion

        #region IEngineCore Members

        public void RegisterEngineModule(IEngineModule module)
        {
            lock (m_mtxEngine)
            {
                // engine has's already been started
                if (EngineState.Halted != m_eState)
                {
                    // Registration after Start is silently ignored and the module's Engine
                    // property is left untouched.
                    return;
                }

                // List allows duplicates, so registering the same module twice makes every
                // per-frame and lifecycle call reach it twice.
                m_arrModules.Add(module);

                module.Engine = this;
            }
        }

        public void UnregisterEngineModule(IEngineModule module)
        {
            lock (m_mtxEngine)
            {
                // engine has already been started
                if (EngineState.Halted != m_eState)
                {
                    return;
                }

                // Removes only the first occurrence; Engine is cleared even if the module was not
                // in the list.
                m_arrModules.Remove(module);

                module.Engine = null;
            }
        }

        #endregion

        #region IEngineCoreInternal Members

        ///<summary>
        /// Retrieves an offset to frame cycle related clock device.
        ///</summary>
        public long GetSystemOffset()
        {
            // ToFileTime yields UTC file time in 100-ns ticks and the counter's microseconds are
            // multiplied by 10 into the same unit, so the result is wall-clock time minus counter
            // time in 100-ns ticks.
            long remoteTime = DateTime.Now.ToFileTime();
            long localTime = HighResolutionCounter.Microseconds*10;
            long timeOffset = remoteTime - localTime;
            return timeOffset;
        }

        public void SetSynchronisationStart(long remoteStartPosition)
        {
            // Position becomes the counter time elapsed since the given start, and the current
            // counter time is stored as pause mark, so a Resume from a paused state counts its
            // shift from this moment.
            long refusePosition = HighResolutionCounter.Microseconds;
            m_fStartTime = remoteStartPosition;
            m_fPosition = refusePosition - remoteStartPosition;

            m_fPaused = refusePosition;
        }

        public long ShowtimeToClocktime(long showtime)
        {
            // Maps showtime to counter time: with start time 5000000, showtime 16666 is output at
            // clock 5016666.
            return showtime + m_fStartTime;
        }

        public long CalculateOutputTime(long position)
        {
            return ShowtimeToClocktime(position + TargetLatency);
        }

        public long CalculateLatestRenderStartTime(long position)
        {
            // Output clock time minus 10000 µs output latency minus 10000 µs minimum render time.
            // With the defaults, position 16666 and start S give S + 16666 + 133328 − 20000 = S +
            // 129994.
            return CalculateOutputTime(position) - OutputLatency - MinRenderLatency;
        }

        public void Start()
        {
            // prevent variable from changing while accessing it
            lock (m_mtxEngine)
            {
                // Only a halted engine is built up; a paused one is resumed, which works inside
                // this lock because Monitor locks are reentrant, and a running or stopping one is
                // left as is.
                if (EngineState.Halted == m_eState)
                {
                    #region Initialization

                    // Modules must be initialized before CreateStageState asks them for details
                    // below.
                    Initialize();

                    #endregion

                    #region Runtime Setup

                    m_fStartTime = HighResolutionCounter.Microseconds;
                    m_fPosition = 0;

                    // The first slot is one interval after showtime zero; TargetLatency then
                    // becomes eight intervals, 133328 µs at the default 16666 µs interval.
                    m_nextCalculation = m_updateInterval;

                    // We'll have all output requests buffered and use the remainder for calculations
                    TargetLatency = m_updateInterval*8;

                    #endregion

                    #region Threads & Flags

                    m_thdUpdate = new RenderThread(this);
                    m_thdOutput = new OutputThread(this);
                    // Render thread results flow straight into the output thread's channel.
                    m_thdUpdate.OutputQueue = m_thdOutput.InputChannel;

                    #endregion

                    #region Engine queue initialization

                    // prepare rendering thread queue
                    // store first result states
                    for (int i = 0; i < 10; i++)
                    {
                        // These ten states are the ones the output thread later hands back; right
                        // after start no deadline has passed, so they get showtimes 16666, 33332,
                        // … 166660 at the default interval.
                        QueueStageState(CreateStageState());
                    }

                    #endregion

                    #region Thread start

                    m_thdOutput.Start();
                    m_thdUpdate.Start();

                    // State turns Running only after both threads have started.
                    m_eState = EngineState.Running;

                    #endregion

                    #region Notifications

                    m_logger.Info("Rendering worker started");
                    OnStarted();

                    #endregion
                }
                else if (EngineState.Paused == m_eState)
                {
                    Resume();
                }
            }
        }

        public void Stop()
        {
            // prevent variable from changing while accessing it
            lock (m_mtxEngine)
            {
                // Stop on a halted engine does nothing, so Dispose after an explicit Stop, or a
                // repeated Stop, has no further effect.
                if (EngineState.Halted != m_eState)
                {
                    // Stopping is visible through State while threads, pool and modules are torn
                    // down.
                    m_eState = EngineState.Stopping;

                    m_thdUpdate.Terminate(true);
                    m_thdOutput.Terminate(true);
                    m_thdUpdate.Dispose();
                    m_thdOutput.Dispose();
                    // With both references nulled, Fps reports 0 from here on.
                    m_thdUpdate = null;
                    m_thdOutput = null;

                    Pool.Stop();

                    for (int i = 0; i < m_arrModules.Count; i++)
                    {
                        m_arrModules[i].Deinitialize();
                    }

                    // Times are reset so StartTime and Position read 0 while halted.
                    m_fStartTime = 0;
                    m_fPosition = 0;

                    m_eState = EngineState.Halted;

                    m_logger.Info("Rendering worker stopped");
                    OnStopped();
                }
            }
        }

        public void Pause()
        {
            lock (m_mtxEngine)
            {
                if (EngineState.Running == m_eState)
                {
                    // Only the render thread is paused; the output thread and its timer keep
                    // running.
                    m_fPaused = HighResolutionCounter.Microseconds;
                    m_thdUpdate.Pause();

                    m_eState = EngineState.Paused;

                    m_logger.Info("Rendering worker paused");
                    OnPaused();
                }
            }
        }

        public void Resume()
        {
            lock (m_mtxEngine)
            {
                if (EngineState.Paused == m_eState)
                {
                    // Calculation resumes one interval after the last processed showtime.
                    m_nextCalculation = m_fPosition + m_updateInterval;

                    // Shifts the start by the paused span so showtimes keep their meaning: paused
                    // at clock 10000000 and resumed at 12500000 moves every output clock time
                    // 2500000 µs later.
                    m_fStartTime += HighResolutionCounter.Microseconds - m_fPaused;
                    m_thdUpdate.Continue();

                    m_eState = EngineState.Running;

                    m_logger.Info("Rendering worker resumed");
                    OnResumed();
                }
            }
        }

        #region Members

        internal void OnStarted()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke; the other On methods below do the same.
            EventHandler h = m_onStarted;

            if (null != h)
            {
                h(this, EventArgs.Empty);
            }
        }

        internal void OnInitialized()
        {
            EventHandler h = m_onInitialized;

            if (null != h)
            {
                h(this, EventArgs.Empty);
            }
        }

        internal void OnStopped()
        {
            EventHandler h = m_onStopped;

            if (null != h)
            {
                h(this, EventArgs.Empty);
            }
        }

        internal void OnPaused()
        {
            EventHandler h = m_onPaused;

            if (null != h)
            {
                h(this, EventArgs.Empty);
            }
        }

        internal void OnResumed()
        {
            EventHandler h = m_onResumed;

            if (null != h)
            {
                h(this, EventArgs.Empty);
            }
        }

        internal void RenderOutput(IStageState state)
        {
            // Called by the output thread for each received state, before DispatchOutput; modules
            // run in registration order.
            for (int i = 0; i < m_arrModules.Count; i++)
            {
                m_arrModules[i].RenderOutput(state);
            }
        }
        internal void DispatchOutput(long outputTime, IStageState state)
        {
            for (int i = 0; i < m_arrModules.Count; i++)
            {
                // outputTime is already counter time, converted from the state's showtime by the
                // output thread.
                m_arrModules[i].DispatchOutput(outputTime, state);
            }
        }
        internal void QueueStageState(IStageState state)
        {
            // Called by the priming loop in Start and by the output thread's timer; the current
            // counter time decides which slots are already too late.
            long time = HighResolutionCounter.Microseconds;
            // We'll used a fixed frame delta time.
            long delta = m_updateInterval;
            // Skips slots whose latest render start has passed. Example with start S, interval
            // 16666 and latency 133328: at clock S + 150000, slot 16666 (deadline S + 129994) and
            // slot 33332 (S + 146660) are skipped, slot 49998 (S + 163326) is used, and the next
            // slot becomes 66664.
            while (time > CalculateLatestRenderStartTime(m_nextCalculation))
            {
                m_nextCalculation += delta;
            }

            // OutputTime holds showtime, not counter time.
            state.OutputTime = m_nextCalculation;
            m_thdUpdate.InputChannel.Send(state);

            m_nextCalculation += delta;
        }
        internal void ProcessStageState(IStageState state)
        {
            // Before any module work for this state, content is cleaned up and all pending module
            // configuration updates are applied.
            RuntimeContent.Cleanup();
            ModuleUpdateCoordinator.Update();

            // Every module's BeginStateDetailInit runs before any InitStageStateDetail, and
            // EndStateDetailInit runs for all modules even if an earlier call throws; the
            // exception then propagates and UpdateStage is skipped.
            try
            {
                for (int i = 0; i < m_arrModules.Count; i++)
                {
                    m_arrModules[i].BeginStateDetailInit();
                }

                for (int i = 0; i < m_arrModules.Count; i++)
                {
                    m_arrModules[i].InitStageStateDetail(state);
                }
            }
            finally
            {
                for (int i = 0; i < m_arrModules.Count; i++)
                {
                    m_arrModules[i].EndStateDetailInit();
                }
            }

            for (int i = 0; i < m_arrModules.Count; i++)
            {
                m_arrModules[i].UpdateStage(state);
            }

            // Position advances only after every module has updated this state; a throwing module
            // leaves Position at the previous value.
            Interlocked.Exchange(ref m_fPosition, state.OutputTime);
        }

        internal void ThreadErrorHandling()
        {
            // The count captured here decides this call's branch, even if more errors arrive
            // before the recovery thread runs.
            int errorCount = Interlocked.Increment(ref m_iErrCount);
            // Recovery runs on a new thread rather than on the calling worker, since Stop
            // terminates and disposes the worker threads.
            new Thread(
                delegate()
                    {
                        // In unload mode the engine is always stopped and started again; the third
                        // and later errors raise RecurringErrorOccurred and reset the counter,
                        // earlier ones raise Failed.
                        if (UnloadShowOnError)
                        {
                            Stop();
                            if (errorCount > 2)
                            {
                                m_logger.Fatal("A minute has passed since the last error occurred, shutting down...");
                                if (m_onRecurringError != null)
                                    m_onRecurringError(this, EventArgs.Empty);
                                Interlocked.Exchange(ref m_iErrCount, 0);
                            }
                            else
                            {
                                if (m_onFailed != null)
                                    m_onFailed(this, EventArgs.Empty);
                            }
                            Start();
                        }
                        else
                        {
                            // Without unload mode the engine keeps running after the first two
                            // errors and only Failed is raised; from the third error on it is
                            // stopped without restart and RecurringErrorOccurred is raised.
                            if (errorCount > 2)
                            {
                                Stop();
                                m_logger.Fatal("A minute has passed since the first fatal error occurred, shutting down...");
                                if (m_onRecurringError != null)
                                    m_onRecurringError(this, EventArgs.Empty);
                            }
                            else
                            {
                                if (m_onFailed != null)
                                    m_onFailed(this, EventArgs.Empty);
                            }
                        }
                    }).Start();
        }

        private IStageState CreateStageState()
        {
            IStageState state = new StageState();
            // Each module contributes at most one detail; a null detail is skipped.
            for (int i = 0; m_arrModules.Count > i; ++i)
            {
                IStageStateDetail detail = m_arrModules[i].CreateStageStateDetail();
                if (null != detail)
                {
                    state.SetDetail(detail);
                }
            }
            return state;
        }

        private void Initialize()
        {
            // The task pool starts before modules initialize, and Initialized is raised only after
            // every module's Initialize has returned.
            Pool.Start();
            for (int i = 0; i < m_arrModules.Count; i++)
            {
                m_arrModules[i].Initialize();
            }
            OnInitialized();
        }
        #endregion

        #endregion

        #endregion
    }
}
