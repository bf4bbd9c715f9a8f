/*
 * Raises Tick from a periodic Windows multimedia timer. The constructor reads the device timer
 * capabilities once per process into static fields and raises the system timer resolution to the
 * minimum period, which Dispose lowers again. Start schedules a periodic event whose callback
 * invokes the Tick handlers on a thread the multimedia timer supplies. Stop kills that event, and
 * changing Period while running restarts it.
 */
namespace Torverex.Base.Timing {
	using System.Runtime.InteropServices;
	using System;
	using System.Threading;

	sealed class WindowsTimer : ITimer, IDisposable {
		private const int TIME_PERIODIC = 0x0001;
		/// <summary>
		/// With this flag no callback occurs after timeKillEvent returns, so Stop leaves no tick in
		/// flight.
		/// </summary>
		private const int TIME_KILL_SYNCHRONOUS = 0x0100;

		private EventHandler handlers;

		private int eventId;

		private volatile int resolution;
		/// <summary>
		/// Kept in a field so the delegate handed to timeSetEvent stays reachable; if it were
		/// collected, the native timer would be left holding an invalid callback.
		/// </summary>
		private readonly TimeCallback lowLevelCallback;
		private volatile bool disposed;

		/// <summary>
		/// Shared by all instances and filled on the first construction only.
		/// </summary>
		private static TimerCaps capabilities;
		private static bool isCapabilitiesFetched;

		private bool isRunning;

		[DllImport("winmm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int timeGetDevCaps(ref TimerCaps capabilities, int size);

		[DllImport("winmm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int timeSetEvent(int msDelay, int msResolution, TimeCallback callback, int user, int eventType);

		[DllImport("winmm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int timeKillEvent(int id);

		[DllImport("winmm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int timeBeginPeriod(int msPeriod);

		[DllImport("winmm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int timeEndPeriod(int msPeriod);

		private delegate void TimeCallback(int id, int msg, int user, int param1, int param2);

		public WindowsTimer() {
			if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix) {
				throw new InvalidOperationException("Only use on windows");
			}

			if (!isCapabilitiesFetched) {
				timeGetDevCaps(ref capabilities, Marshal.SizeOf(capabilities));
				isCapabilitiesFetched = true;
			}

			// Period starts at the smallest supported value.
			this.resolution = Capabilities.PeriodMin;
			// Each instance raises the resolution once here and undoes it once in Dispose, so the
			// two calls stay paired per instance.
			timeBeginPeriod(Capabilities.PeriodMin);

			this.lowLevelCallback = this.HandleLowLevelTick;

			this.IsRunning = false;
		}

		public event EventHandler Tick {
			add {
				EventHandler old;
				EventHandler @new;
				do {
					old = this.handlers;
					@new = (EventHandler)Delegate.Combine(old, value);
				} while (Interlocked.CompareExchange(ref this.handlers, @new, old) != old); // C# made me do this
			}
			remove {
				EventHandler old;
				EventHandler @new;
				do {
					old = this.handlers;
					@new = (EventHandler)Delegate.Remove(old, value);
				} while (Interlocked.CompareExchange(ref this.handlers, @new, old) != old); // C# made me do this
			}
		}

		~WindowsTimer() {
			this.Dispose(false);
		}

		public int Period {
			get {
				if (this.disposed) {
					throw new ObjectDisposedException(base.GetType().FullName);
				}

				return this.resolution;
			}
			set {
				if (this.disposed) {
					throw new ObjectDisposedException(base.GetType().FullName);
				}

				// Values outside the device's supported range are rejected before any state
				// changes, e.g. 0 throws whenever PeriodMin is at least 1.
				if (value < Capabilities.PeriodMin || value > Capabilities.PeriodMax) {
					throw new InvalidOperationException("These resolutions are not supported by the hardware on this platform!");
				}

				this.resolution = value;

				if (this.IsRunning) {
					this.Stop();
					this.Start();
				}
			}
		}

		public bool IsRunning {
			get => this.isRunning;
			private set => this.isRunning = value;
		}

		public static TimerCaps Capabilities => capabilities;

		public bool Start() {
			if (this.disposed) {
				throw new ObjectDisposedException(base.GetType().FullName);
			}

			if (this.IsRunning) {
				return true;
			}

			// Delay is Period in milliseconds, and resolution 0 asks for the finest accuracy.
			// timeSetEvent returns 0 on failure, in which case IsRunning stays false and Start
			// returns false.
			this.eventId = timeSetEvent(this.Period, 0, this.lowLevelCallback, 0, TIME_PERIODIC | TIME_KILL_SYNCHRONOUS);
			if (this.eventId != 0) {
				this.IsRunning = true;
				return true;
			}

			return false;
		}

		public void Stop() {
			if (this.disposed) {
				throw new ObjectDisposedException(base.GetType().FullName);
			}

			if (!this.IsRunning) {
				return;
			}

			timeKillEvent(this.eventId);
			this.IsRunning = false;
		}

		private void Dispose(bool explicitly) {
			// Runs once: later calls, whether from Dispose or the finalizer, return at once.
			if (this.disposed) {
				return;
			}

			if (this.IsRunning) {
				this.Stop();
			}

			timeEndPeriod(Capabilities.PeriodMin);
			this.disposed = true;

			if (explicitly) {
				GC.SuppressFinalize(this);
			}
		}

		public void Dispose() {
			this.Dispose(true);
		}

		private void HandleLowLevelTick(int id, int msg, int user, int param1, int param2) {
			// Takes a snapshot of the handler list so a concurrent remove cannot null it between
			// the check and the call.
			EventHandler handlers = this.handlers;
			if (handlers != null) {
				handlers(this, EventArgs.Empty);
			}
		}
	}
}
