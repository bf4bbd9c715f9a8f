namespace Torverex.Base.Timing {
	using System;
	using System.Threading;

	/// <summary>
	/// Periodic timer for Unix hosts on the managed thread pool. Unlike
	/// <see cref="ThreadingTimer"/> the next tick is scheduled only when the handlers of the
	/// previous one have returned, so ticks never overlap.
	/// </summary>
	public sealed class MonoTimer : ITimer, IDisposable {
		private readonly object access = new object();

		private System.Threading.Timer timer;

		private int period;

		public int Period {
			get => this.period;
			set {
				lock (this.access) {
					this.period = value;
					this.timer?.Change(Math.Max(1, value), Timeout.Infinite);
				}
			}
		}

		public bool IsRunning {
			get {
				lock (this.access) {
					return this.timer != null;
				}
			}
		}

		public event EventHandler Tick;

		/// <summary>
		/// Starting a running timer keeps it running; returns false when the period is not positive.
		/// </summary>
		public bool Start() {
			lock (this.access) {
				if (this.period <= 0) {
					return false;
				}
				if (this.timer == null) {
					this.timer = new System.Threading.Timer(this.OnTimer, null, this.period, Timeout.Infinite);
				}
				return true;
			}
		}

		public void Stop() {
			lock (this.access) {
				this.timer?.Dispose();
				this.timer = null;
			}
		}

		public void Dispose() {
			this.Stop();
		}

		private void OnTimer(object state) {
			lock (this.access) {
				if (this.timer == null) {
					return;
				}
			}
			try {
				this.Tick?.Invoke(this, EventArgs.Empty);
			}
			finally {
				lock (this.access) {
					this.timer?.Change(Math.Max(1, this.period), Timeout.Infinite);
				}
			}
		}
	}
}
