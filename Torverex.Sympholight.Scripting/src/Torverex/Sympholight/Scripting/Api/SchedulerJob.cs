/*
 * Runs a repeating job on its own named thread. Start calls OnStarting, then the thread loops,
 * calling OnScheduling and waiting the returned time on a reset event. Trigger cuts a wait short.
 * Stop clears the active flag, wakes the thread and calls OnStopping. Each instance registers with
 * the scheduler when constructed and unregisters when disposed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Autofac;
using Torverex.Contracts.Scheduler;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
	[ApiLicense(License.Contracts.Internal.LicenseOptions.WRM_015)]
	public abstract class SchedulerJob : ISchedulerJob
	{
		/// <summary>
		/// Setting this event, by Trigger or Stop, ends the loop's current wait early; it is reset
		/// before each OnScheduling call.
		/// </summary>
		private readonly ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

		private readonly string _identifier;
		private Thread _thread;
		/// <summary>
		/// Volatile because Stop writes it on the caller's thread while the scheduling thread reads
		/// it.
		/// </summary>
		private volatile bool _isActive;
		private bool disposedValue;
		private bool _onstarted = false;
		private bool _onstopped = false;

		protected SchedulerJob(string identifier)
		{
			_identifier = identifier;
			((Providers.Scheduler)torverex.Scheduler)?.AddSchedulerJob(this);
		}

		public void Dispose()
		{
			// After the first call disposedValue is true, so a repeated Dispose passes false and
			// does nothing.
			Dispose(!disposedValue);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				disposedValue = true;

				Stop();

				((Providers.Scheduler)torverex.Scheduler)?.RemoveSchedulerJob(this);

				_manualResetEvent.Reset();
				_manualResetEvent.Dispose();
			}
		}

		/// <inheritdoc cref="ISchedulerJob"/>   
		public string Identifier => _identifier;

		public bool IsActive => _isActive;

		/// <inheritdoc />
		public void Trigger()
		{
			// Only a thread blocked in its wait is woken; a trigger while OnScheduling runs is
			// dropped, and the reset before the next call would clear it anyway.
			if (IsActive && _thread != null && _thread.ThreadState == ThreadState.WaitSleepJoin)
				_manualResetEvent?.Set();
		}

		/// <inheritdoc />
		public void Start()
		{
			if (IsActive || _thread != null)
				return;

			_isActive = true;
			try
			{
				OnStarting();
			}
			catch (Exception e)
			{
				torverex.Logging.Fatal($"Job: {Identifier} ( OnStarting ) - " +
				                  $"Message: {e.Message} - Source: {e.Source} - StackTrace: {e.StackTrace}", false);
			}

			// Only the base OnStarting sets this flag, so an override that does not call it leaves
			// the thread unstarted.
			if (!_onstarted)
			{
				torverex.Logging.Fatal("You have forgotten to overwrite OnStarting in " + GetType().Name + " Job: " + Identifier + "!", true);
				_onstarted = false;
				return;
			}

			_thread = new Thread(Scheduling) { Name = Identifier };
			_thread.Start();
		}

		/// <inheritdoc />
		public void Stop()
		{ 
			if (!IsActive)
				return;

			_isActive = false;
			_manualResetEvent?.Set();
			// Waits at most 50 ms; a thread still running after that leaves its loop, because
			// _thread no longer matches it.
			_thread?.Join(50);
			_thread = null;

			try
			{
				OnStopping();
			}
			catch (Exception e)
			{
				torverex.Logging.Fatal($"Job: {Identifier} ( OnStopping ) - " +
				                  $"Message: {e.Message} - Source: {e.Source} - StackTrace: {e.StackTrace}", false);
			}
			if (!_onstopped)
			{
				torverex.Logging.Fatal("You have forgotten to overwrite OnStopped in " + GetType().Name + " Job: " + Identifier + "!", true);
				_onstarted = false;
			}

			_manualResetEvent?.Reset();
		}

		private void Scheduling()
		{
			while (IsActive && _thread == Thread.CurrentThread)
			{
				_manualResetEvent.Reset();
				var waitTime = 0;
				try
				{
					OnScheduling(out waitTime);
				}
				catch (Exception e)
				{
					torverex.Logging.Fatal($"Job: {Identifier} ( OnScheduling ) - Message: {e.Message} - " +
					                  $"Source: {e.Source} - StackTrace: {e.StackTrace}", false);
				}
				// If OnScheduling throws, the loop retries after the minimum wait time.
				waitTime = CorrectSchedulingWaitTime(waitTime);

				if (IsActive)
					_manualResetEvent.WaitOne(waitTime);
			}
		}

		/// <inheritdoc />
		protected virtual void OnStarting()
		{
			_onstarted = true;
		}

		/// <inheritdoc />
		protected virtual void OnStopping()
		{
			_onstopped = true;
		}

		public abstract void OnScheduling(out int waitTimeInMilliseconds);

		/// <summary>
		/// MinWaitTime is 10
		/// </summary>
		/// <param name="waitTimeInMilliseconds"></param>
		/// <returns></returns>
		protected int CorrectSchedulingWaitTime(int waitTimeInMilliseconds)
		{
			// -1 is an infinite WaitOne timeout, so the job then runs again only on Trigger or
			// Stop; 0 to 9 become 10, e.g. 3 returns 10.
			if (waitTimeInMilliseconds < 0)
				return -1;

			// fix MinWaitTime to 10 ms
			if (waitTimeInMilliseconds < 10)
				return 10;

			return waitTimeInMilliseconds;
		}
	}
}
