/*
 * Drives a three-stage frame pipeline over a pool of four frame objects that circulate between a
 * render thread, an output thread and a timer callback. ScheduleFrame stamps a frame with a due
 * time relative to startTime and queues it for the render thread. The render thread runs the
 * config updaters and each module's per-frame work, then passes the frame to the output thread.
 * The output thread has each module produce and dispatch output for the frame's absolute time and
 * parks the frame in the dispatch queue, where a timer tick picks it up once that time has passed
 * and schedules it again. Start, Pause, Resume and Stop change the shared volatile state under one
 * lock, and the worker loops read that state to decide whether to work, idle or exit; a worker
 * that throws triggers a stop and restart on a separate thread, and repeated failures halt the
 * engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Timing;
using ITimer = Torverex.Base.Timing.ITimer;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.RenderEngine.Core;
using log4net;

namespace Torverex.RenderEngine
{
	internal sealed class RenderEngineControl : IRenderEngineControl, IDisposable
	{
		/// <summary>
		/// Dispose runs the full Stop, which joins both worker threads, so it must not be called
		/// from the render or output thread.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// A second Dispose returns here, so the signals are disposed only once.
			if (this.disposed)
			{
				return;
			}
			if (disposing)
			{
				// Stop runs before the signals are disposed because it sets both signals to wake
				// the worker loops and waits for them to exit.
				this.Stop();
				this.renderSignal.Dispose();
				this.outputSignal.Dispose();
			}
			this.disposed = true;
		}

		/// <summary>
		/// Setting DesiredFramesPerSecond to 30 fills frameInterval (33333 µs) and bufferDuration
		/// (66666 µs) before any frame is scheduled. The timer's ticks feed OnTimerTick, which has
		/// nothing to move until frames reach the dispatch queue.
		/// </summary>
		public RenderEngineControl(IEnumerable<IEngineModule> modules, IEnumerable<IEngineModuleConfigUpdater> configUpdaters, ITimer timer, RuntimeContent runtimeContent)
		{
			this.stateLock = new object();
			this.dispatchQueueLock = new object();
			this.renderQueueLock = new object();
			this.outputQueueLock = new object();
			this.tickLock = new object();
			this.log = LogManager.GetLogger("LoggerRepository", "RenderEngineControl");
			this.dispatchQueue = new Queue<FrameState>();
			this.renderQueue = new Queue<FrameState>();
			this.outputQueue = new Queue<FrameState>();
			this.renderSignal = new ManualResetEvent(false);
			this.outputSignal = new ManualResetEvent(false);
			this.modules = modules.ToArray<IEngineModule>();
			this.configUpdaters = configUpdaters.ToArray<IEngineModuleConfigUpdater>();
			this.timer = timer;
			this.runtimeContent = runtimeContent;
			this.DesiredFramesPerSecond = 30f;
			this.timer.Period = 1;
			this.timer.Tick += this.OnTimerTick;
		}

		/// <summary>
		/// Serializes Start, Pause, Resume and Stop; Monitor locks are reentrant, so Start can call
		/// Resume while holding it.
		/// </summary>
		private readonly object stateLock;

		private readonly object dispatchQueueLock;

		/// <summary>
		/// Guards renderQueue and nextOutputTime; ScheduleFrame takes it even when the caller
		/// already holds it, as Resume does.
		/// </summary>
		private readonly object renderQueueLock;

		private readonly object outputQueueLock;

		/// <summary>
		/// Held by OnTimerTick for its whole drain loop and by Start while it clears the queues, so
		/// the two never overlap; it also confines the fps counters to one thread at a time.
		/// </summary>
		private readonly object tickLock;

		private readonly ILog log;

		/// <summary>
		/// The array order is the call order for every per-module stage.
		/// </summary>
		private readonly IEngineModule[] modules;

		private readonly IEngineModuleConfigUpdater[] configUpdaters;

		private readonly ITimer timer;

		private readonly RuntimeContent runtimeContent;

		/// <summary>
		/// Frames that have been output wait here until OnTimerTick sees their due time pass.
		/// </summary>
		private readonly Queue<FrameState> dispatchQueue;

		private readonly Queue<FrameState> renderQueue;

		private readonly Queue<FrameState> outputQueue;

		/// <summary>
		/// Set whenever a frame is queued for its thread and by Stop; each loop resets its signal
		/// only after finding its queue empty.
		/// </summary>
		private readonly ManualResetEvent renderSignal;

		private readonly ManualResetEvent outputSignal;

		private bool disposed;

		/// <summary>
		/// Twice frameInterval, in microseconds; added to a frame's due time when judging whether
		/// there is still time to render it.
		/// </summary>
		private long bufferDuration;

		/// <summary>
		/// Next due time, relative to startTime, that ScheduleFrame hands out.
		/// </summary>
		private long nextOutputTime;

		/// <summary>
		/// Counter value taken by Pause or SetSynchronisationStart; Resume measures the pause from
		/// it.
		/// </summary>
		private long pauseTime;

		/// <summary>
		/// OutputTime of the most recently rendered frame, relative to startTime.
		/// </summary>
		private long position;

		/// <summary>
		/// Counter value that each frame's relative OutputTime is added to for an absolute time.
		/// </summary>
		private long startTime;

		private long frameInterval;

		/// <summary>
		/// Counts worker failures; Start and Stop leave it unchanged, so the count carries across
		/// restarts.
		/// </summary>
		private int errorCount;

		private float desiredFramesPerSecond;

		/// <summary>
		/// Frames counted since fpsReferenceTime; restarts after 15.
		/// </summary>
		private int fpsFrameCounter;

		private long fpsReferenceTime;

		private volatile float currentFramesPerSecond;

		/// <summary>
		/// Volatile because both worker loops and the timer read it without taking stateLock.
		/// </summary>
		private volatile EngineState state;

		private Thread renderThread;

		private Thread outputThread;

		private EventHandler started;

		private EventHandler stopped;

		private EventHandler paused;

		private EventHandler resumed;

		private EventHandler recurringErrorOccurred;

		/// <summary>
		/// Add and remove use a compare-and-swap loop instead of a lock: combine with a snapshot,
		/// publish only if the field still holds that snapshot, otherwise retry with what another
		/// thread stored. The other four events follow the same pattern.
		/// </summary>
		public event EventHandler Started
		{
			add
			{
				EventHandler eventHandler = this.started;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.started, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.started;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.started, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler Stopped
		{
			add
			{
				EventHandler eventHandler = this.stopped;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.stopped, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.stopped;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.stopped, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler Paused
		{
			add
			{
				EventHandler eventHandler = this.paused;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.paused, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.paused;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.paused, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler Resumed
		{
			add
			{
				EventHandler eventHandler = this.resumed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.resumed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.resumed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.resumed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event EventHandler RecurringErrorOccurred
		{
			add
			{
				EventHandler eventHandler = this.recurringErrorOccurred;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.recurringErrorOccurred, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.recurringErrorOccurred;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.recurringErrorOccurred, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public float DesiredFramesPerSecond
		{
			get
			{
				return this.desiredFramesPerSecond;
			}
			set
			{
				// Values outside 1 to 60 are clamped, so frameInterval stays between 16666 and
				// 1000000 µs.
				if (value < 1f)
				{
					value = 1f;
				}
				if (value > 60f)
				{
					value = 60f;
				}
				this.desiredFramesPerSecond = value;
				// At 30 fps, 1E+06f / 30f is 33333.33, truncated to 33333, and bufferDuration
				// becomes 66666.
				this.frameInterval = (long)(1E+06f / value);
				this.bufferDuration = this.frameInterval * 2L;
			}
		}

		public float CurrentFramesPerSecond
		{
			get
			{
				return this.currentFramesPerSecond;
			}
		}

		public long StartTime
		{
			get
			{
				return Interlocked.Read(ref this.startTime);
			}
		}

		public long Position
		{
			get
			{
				return Interlocked.Read(ref this.position);
			}
		}

		public EngineState State
		{
			get
			{
				return this.state;
			}
		}

		public void Start()
		{
			lock (this.stateLock)
			{
				// A call while Running or Stopping matches no case and does nothing.
				switch (this.state)
				{
				case EngineState.Stopped:
					// Modules are initialized before CreateFrameState asks them for frame details.
					for (int i = 0; i < this.modules.Length; i++)
					{
						this.modules[i].Initialize();
					}
					this.startTime = HighResolutionCounter.Microseconds;
					this.position = 0L;
					this.nextOutputTime = this.frameInterval;
					this.bufferDuration = this.frameInterval * 2L;
					// Four frames are created here. They are the only frames that cycle through
					// the render, output and dispatch queues; frames left there by an earlier run
					// are dropped first.
					lock (this.tickLock)
					{
						this.renderQueue.Clear();
						this.outputQueue.Clear();
						this.dispatchQueue.Clear();
					}
					// Right after start at 30 fps, elapsed is about 0, below 33333 + 66666 -
					// 20000, so the four frames get OutputTimes 33333, 66666, 99999 and 133332,
					// and nextOutputTime ends at 166665.
					for (int i = 0; i < 4; i++)
					{
						this.ScheduleFrame(this.CreateFrameState());
					}
					this.timer.Start();
					// State must be Running before the threads start, because both loops exit at
					// once while it is Stopped or Stopping.
					this.state = EngineState.Running;
					this.outputThread = new Thread(new ThreadStart(this.OutputLoop))
					{
						Name = "Processing - C# Interop"
					};
					this.outputThread.Start();
					this.renderThread = new Thread(new ThreadStart(this.RenderLoop))
					{
						Name = "Rendering - C# Interop"
					};
					this.renderThread.Start();
					this.log.Info("Render Engine Started");
					// Handlers run on the caller's thread while stateLock is still held.
					EventHandler eventHandler = this.started;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
					break;
				case EngineState.Paused:
					this.Resume();
					break;
				}
			}
		}

		public void Pause()
		{
			lock (this.stateLock)
			{
				if (this.state == EngineState.Running)
				{
					this.pauseTime = HighResolutionCounter.Microseconds;
					// The worker loops see Paused and leave queued frames where they are;
					// OnTimerTick still reschedules due frames but reports 0 fps.
					this.state = EngineState.Paused;
					this.log.Info("Render Engine Paused");
					EventHandler eventHandler = this.paused;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
				}
			}
		}

		public void Resume()
		{
			lock (this.stateLock)
			{
				if (this.state == EngineState.Paused)
				{
					// The next slot follows the last rendered frame.
					this.nextOutputTime = this.position + this.frameInterval;
					// Shifts startTime by the pause length so relative times continue where they
					// stopped; paused at 5000000 µs and resumed at 7000000 µs moves startTime, and
					// every absolute due time with it, forward by 2000000 µs.
					this.startTime += HighResolutionCounter.Microseconds - this.pauseTime;
					this.state = EngineState.Running;
					lock (this.renderQueueLock)
					{
						// The queue is copied and cleared first because ScheduleFrame enqueues
						// into the same queue, which cannot change while it is being enumerated.
						List<FrameState> list = new List<FrameState>(this.renderQueue);
						this.renderQueue.Clear();
						foreach (FrameState frameState in list)
						{
							this.ScheduleFrame(frameState);
						}
					}
					this.log.Info("Render Engine Resumed");
					EventHandler eventHandler = this.resumed;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
				}
			}
		}

		public void Stop()
		{
			lock (this.stateLock)
			{
				if (this.state != EngineState.Stopped)
				{
					// Stopping is set first so the woken loops break out instead of taking another
					// frame.
					this.state = EngineState.Stopping;
					// The dispatch timer that Start started stops first, so no tick schedules a
					// frame once the signals are disposed.
					this.timer.Stop();
					// Setting both signals releases threads blocked in WaitOne so they can see
					// Stopping.
					this.renderSignal.Set();
					this.outputSignal.Set();
					// Joining from either worker thread would never return, which is why
					// RestartAfterError calls Stop from a new thread.
					this.renderThread.Join();
					this.outputThread.Join();
					this.renderThread = null;
					this.outputThread = null;
					// Modules are deinitialized only after both threads have exited, so no frame
					// work is still running against them.
					for (int i = 0; i < this.modules.Length; i++)
					{
						this.modules[i].Deinitialize();
					}
					this.startTime = 0L;
					this.position = 0L;
					this.currentFramesPerSecond = 0f;
					this.state = EngineState.Stopped;
					this.log.Info("Render Engine Stopped");
					EventHandler eventHandler = this.stopped;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
				}
			}
		}

		public void SetSynchronisationStart(long remoteStartPosition)
		{
			// Aligns the clock to an external start value on the same counter: position becomes
			// the time elapsed since remoteStartPosition, and pauseTime is now, so a following
			// Resume shifts startTime only by the time after this call and takes nextOutputTime
			// from the new position.
			long microseconds = HighResolutionCounter.Microseconds;
			this.startTime = remoteStartPosition;
			this.position = microseconds - remoteStartPosition;
			this.pauseTime = microseconds;
		}

		private void RenderFrame(FrameState frameState)
		{
			// All updaters are locked before any of them updates entities, and the finally unlocks
			// every one even when an update throws.
			this.runtimeContent.Cleanup();
			for (int i = 0; i < this.configUpdaters.Length; i++)
			{
				this.configUpdaters[i].LockConfiguration();
			}
			try
			{
				for (int i = 0; i < this.configUpdaters.Length; i++)
				{
					this.configUpdaters[i].UpdateEntities();
				}
			}
			finally
			{
				for (int i = 0; i < this.configUpdaters.Length; i++)
				{
					this.configUpdaters[i].UnlockConfiguration();
				}
			}
			frameState.UpdateDetails();
			// Every module runs InitializeFrameState before any module runs RenderFrame on this
			// frame.
			for (int i = 0; i < this.modules.Length; i++)
			{
				this.modules[i].InitializeFrameState(frameState);
			}
			for (int i = 0; i < this.modules.Length; i++)
			{
				this.modules[i].RenderFrame(frameState);
			}
			// Interlocked keeps the 64-bit write whole for readers of Position.
			Interlocked.Exchange(ref this.position, frameState.OutputTime);
		}

		private void RenderOutput(FrameState frameState)
		{
			for (int i = 0; i < this.modules.Length; i++)
			{
				this.modules[i].RenderOutput(frameState);
			}
		}

		private void DispatchOutput(long outputTime, FrameState frameState)
		{
			// outputTime here is absolute, OutputTime plus startTime, as passed by OutputLoop.
			for (int i = 0; i < this.modules.Length; i++)
			{
				this.modules[i].DispatchOutput(outputTime, frameState);
			}
		}

		private void ScheduleFrame(FrameState frameState)
		{
			// The timer and the render thread both schedule frames, so nextOutputTime is read and
			// moved on under the render queue's lock.
			lock (this.renderQueueLock)
			{
				long microseconds = HighResolutionCounter.Microseconds;
				long elapsed = microseconds - this.startTime;
				long interval = this.frameInterval;
				// Pushes the due time forward in whole frame intervals until there is at least a
				// 20 ms margin before it comes up. For example, at 30 fps the interval is 33333 µs
				// and the buffer is 66666 µs. A frame is pushed out when its due time plus the
				// buffer, both relative to the start, falls less than 20000 µs ahead of now.
				while (elapsed > this.nextOutputTime + this.bufferDuration - 10000L - 10000L)
				{
					// Late case at 30 fps: with nextOutputTime 133332 and elapsed 200000, the
					// limit 179998 is exceeded, so it moves to 166665, whose limit 213331 is not,
					// and the frame gets 166665.
					this.nextOutputTime += interval;
				}
				// The frame takes the first slot that clears the margin, and nextOutputTime then
				// moves one more interval so the next frame gets the following slot.
				frameState.OutputTime = this.nextOutputTime;
				this.renderQueue.Enqueue(frameState);
				this.renderSignal.Set();
				this.nextOutputTime += interval;
			}
		}

		private FrameState CreateFrameState()
		{
			FrameState frameState = new FrameState();
			for (int i = 0; i < this.modules.Length; i++)
			{
				FrameDetail frameDetail = this.modules[i].CreateFrameDetail();
				// A module that returns null adds no detail to the frame.
				if (frameDetail != null)
				{
					frameState.SetDetail(frameDetail);
				}
			}
			return frameState;
		}

		/// <summary>
		/// On the render thread, each pass takes at most one frame and either renders it and hands
		/// it to the output thread or, when it is too late, reschedules it.
		/// </summary>
		private void RenderLoop()
		{
			try
			{
				while (this.state != EngineState.Stopped && this.state != EngineState.Stopping)
				{
					// State is checked again after waking because Stop sets this signal to release
					// the wait.
					this.renderSignal.WaitOne();
					EngineState engineState = this.state;
					if (engineState != EngineState.Stopped)
					{
						if (engineState != EngineState.Stopping)
						{
							// While Paused a pass does nothing, leaving frames queued for Resume
							// to reschedule.
							if (engineState != EngineState.Paused)
							{
								FrameState frameState;
								object obj = this.renderQueueLock;
								lock (obj)
								{
									if (this.renderQueue.Count == 0)
									{
										// An empty queue resets renderSignal, so the loop waits
										// for the next scheduled frame.
										this.renderSignal.Reset();
										continue;
									}
									frameState = this.renderQueue.Dequeue();
								}
								// The same 20000 µs margin as ScheduleFrame, on absolute times: at
								// 30 fps a frame due at T is rendered only while now is no later
								// than T + 46666, otherwise it goes back for a later slot.
								if (frameState.OutputTime + this.startTime + this.bufferDuration - HighResolutionCounter.Microseconds < 20000L)
								{
									this.ScheduleFrame(frameState);
								}
								else
								{
									this.RenderFrame(frameState);
									obj = this.outputQueueLock;
									lock (obj)
									{
										this.outputQueue.Enqueue(frameState);
									}
									this.outputSignal.Set();
								}
							}
						}
						else
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// The thread ends here after handing the failure to RestartAfterError.
				this.log.Error("Unhandled error - " + ex.Message, ex);
				this.RestartAfterError();
			}
		}

		private void OutputLoop()
		{
			try
			{
				while (this.state != EngineState.Stopped && this.state != EngineState.Stopping)
				{
					this.outputSignal.WaitOne();
					EngineState engineState = this.state;
					if (engineState != EngineState.Stopped && engineState != EngineState.Stopping)
					{
						if (engineState != EngineState.Paused)
						{
							FrameState frameState;
							object obj = this.outputQueueLock;
							lock (obj)
							{
								if (this.outputQueue.Count == 0)
								{
									this.outputSignal.Reset();
									continue;
								}
								frameState = this.outputQueue.Dequeue();
							}
							this.RenderOutput(frameState);
							// Modules receive the absolute due time, not the relative OutputTime.
							this.DispatchOutput(frameState.OutputTime + this.startTime, frameState);
							obj = this.dispatchQueueLock;
							lock (obj)
							{
								// From here the frame waits for OnTimerTick to schedule it again.
								this.dispatchQueue.Enqueue(frameState);
							}
						}
					}
					else
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				this.log.Error("Unhandled error - " + ex.Message, ex);
				this.RestartAfterError();
			}
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			// Now is read once, so a tick moves each head frame whose absolute due time is at or
			// before that instant and stops at the first that is not yet due.
			long microseconds = HighResolutionCounter.Microseconds;
			lock (this.tickLock)
			{
				for (;;)
				{
					long dueTime;
					FrameState frameState;
					lock (this.dispatchQueueLock)
					{
						if (this.dispatchQueue.Count == 0)
						{
							break;
						}
						frameState = this.dispatchQueue.Peek();
						dueTime = frameState.OutputTime + this.startTime;
						if (microseconds < dueTime)
						{
							break;
						}
						this.dispatchQueue.Dequeue();
					}
					// ScheduleFrame runs outside dispatchQueueLock and takes renderQueueLock
					// itself.
					this.ScheduleFrame(frameState);
					if (this.state != EngineState.Running)
					{
						this.currentFramesPerSecond = 0f;
					}
					else
					{
						// A zero count sets the reference to this frame's due time; when the count
						// reaches 15, fifteen intervals have passed, e.g. 15 × 33333 = 499995 µs
						// at 30 fps gives 1000000 / 499995 × 15 ≈ 30.0, and this frame becomes the
						// new reference.
						if (this.fpsFrameCounter == 15)
						{
							this.currentFramesPerSecond = (float)(1000000.0 / (dueTime - this.fpsReferenceTime) * 15.0);
							this.fpsFrameCounter = 0;
						}
						if (this.fpsFrameCounter == 0)
						{
							this.fpsReferenceTime = dueTime;
						}
						this.fpsFrameCounter++;
					}
				}
			}
		}

		private void RestartAfterError()
		{
			// Each failing worker adds one; the first two failures stop and restart the engine,
			// and from the third on it stops and raises RecurringErrorOccurred. The work runs on a
			// new thread because Stop joins the render and output threads, one of which is the
			// caller.
			int errors = Interlocked.Increment(ref this.errorCount);
			new Thread(delegate()
			{
				if (errors > 2)
				{
					this.Stop();
					this.log.Fatal("Render Engine Halted");
					EventHandler eventHandler = this.recurringErrorOccurred;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
					return;
				}
				this.Stop();
				// Start after Stop takes the Stopped case, rebuilding the frames and both threads.
				this.Start();
			}).Start();
		}
	}
}
