/*
 * Raises Tick periodically through System.Threading.Timer, and is used where the module picks no
 * native timer. The timer object doubles as the running flag, and Tick handlers are invoked on
 * thread-pool threads.
 */
namespace Torverex.Base.Timing {
	using System;
	using System.Threading;

	public sealed class ThreadingTimer : ITimer {
		// please keep up-to-date with the implementation in LinuxTimer
		private System.Threading.Timer timer;

		private int period;

		private EventHandler handlers;

		public ThreadingTimer() {
		}

		public int Period {
			get => this.period;
			set {
				// Setting the same value does nothing; a different value while running disposes
				// and recreates the timer, so the new period counts from that moment.
				if (this.period != value) {
					bool isDoingThings = this.timer != null;
					if (isDoingThings) {
						this.Stop();
					}
					this.period = value;
					if (isDoingThings) {
						this.Start();
					}
				}
			}
		}

		public bool IsRunning => this.timer != null;

		public event EventHandler Tick {
			// Lock-free add: the combined list is published only if handlers still holds the value
			// read. Otherwise the loop retries with the newer list, so concurrent subscribers are
			// not lost.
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

		public bool Start() {
			if (this.timer != null) {
				return true;
			}

			// Due time and period are both the period, so the first tick comes one period after
			// Start; Start always reports success.
			this.timer = new System.Threading.Timer(this.OnInternalTick, null, this.period, this.period);
			return true;
		}

		public void Stop() {
			if (this.timer != null) {
				this.timer.Dispose();
				this.timer = null;
			}
		}

		private void OnInternalTick(object state) {
			// Copies the handler list to a local so a concurrent remove cannot empty it between
			// the null check and the call.
			EventHandler handlers = this.handlers;
			handlers?.Invoke(this, EventArgs.Empty);
		}
	}
}
