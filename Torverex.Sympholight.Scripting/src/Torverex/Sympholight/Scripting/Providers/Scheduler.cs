/*
 * Keeps a registry of scheduler jobs for scripts, looked up by identifier, and disposes the
 * registered jobs when scripting is about to shut down or when the scheduler itself is disposed.
 * The constructor subscribes to the scripting service's BeforeShutDownScripting event. The handler
 * first raises the scheduler's own internal event and then disposes the jobs, and Dispose
 * unsubscribes before running the same cleanup. AddSchedulerJob rejects duplicate identifiers, and
 * RemoveSchedulerJob takes jobs out of the list. ActionSchedulerJob lets a script attach delegates
 * for start, stop and each scheduling cycle, and set how long to wait between cycles.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;
	using System.Collections.Generic;
	using Torverex.Contracts;
	using Torverex.Contracts.Scheduler;
	using Torverex.Contracts.Exceptions;
	using Torverex.Contracts.Internal;
	using global::License.Attributes;
	using Torverex.License.Contracts.Internal;
	using Sympholight.Scripting.Api;
	using Sympholight.Scripting.Management;

	[ScriptLicense(LicenseOptions.ScriptExtension)]
	internal sealed class Scheduler : IScheduler, IDisposable
	{
		/// <summary>
		/// Registered jobs; every read and write of this list in this class happens inside lock
		/// (_lockList).
		/// </summary>
		private readonly List<SchedulerJob> _schedulerJobs;
		private readonly object _lockList = new object();

		#region Create + cleanup
		//---------------------------------------------------

		internal Scheduler()
		{
			_schedulerJobs = new List<SchedulerJob>();

			// Events register
			var scripting = ScriptServiceLocator.Scripting;
			if (scripting != null)
			{
				// Removing first keeps this handler subscribed at most once, and removing a
				// handler that was never added does nothing.
				scripting.BeforeShutDownScripting -= HandleBeforeShutDownScripting;
				scripting.BeforeShutDownScripting += HandleBeforeShutDownScripting;
			}
		}

		public void Dispose()
		{
			var scripting = ScriptServiceLocator.Scripting;
			if (scripting != null)
			{
				scripting.BeforeShutDownScripting -= HandleBeforeShutDownScripting;
			}

			ClearAllSchedulerJobs();
		}

		//---------------------------------------------------
		#endregion


		public ISchedulerJob[] SchedulerJobs
		{
			get
			{
				// Copies the list under the lock, so callers get a snapshot that later adds or
				// removes do not change.
				lock (_lockList)
				{
					ISchedulerJob[] schedulerJobs = new ISchedulerJob[_schedulerJobs.Count];
					for (int counter = 0; counter < _schedulerJobs.Count; counter++)
					{
						schedulerJobs[counter] = _schedulerJobs[counter];
					}

					return schedulerJobs;
				}
			}
		}


		#region Events
		//---------------------------------------------------

		internal event EventHandler BeforeShutDownScripting;

		//---------------------------------------------------
		#endregion


		public IActionSchedulerJob CreateSchedulerJob(string identifier)
		{
			// This method does not put the new job into _schedulerJobs.
			return new ActionSchedulerJob(identifier);
		}

		public ISchedulerJob GetSchedulerJobByIdentifier(string identifier)
		{
			lock (_lockList)
			{
				foreach (var schedulerJob in _schedulerJobs)
				{
					// String == is an ordinal comparison; the first match is returned, and null is
					// returned when nothing matches.
					if (schedulerJob.Identifier == identifier)
						return schedulerJob;
				}
			}

			return null;
		}

		internal void AddSchedulerJob(SchedulerJob job)
		{
			lock (_lockList)
			{
				// The duplicate check and the Add run under one lock, so two jobs with the same
				// identifier cannot both pass the check.
				foreach (var schedulerJob in _schedulerJobs)
				{
					if (schedulerJob.Identifier == job.Identifier)
						throw new IdentifierNotUniqueException("A scheduler job with the identifier = \"" + job.Identifier + "\" already exists. Create Scheduler Job instances always by unique identifiers!");
				}

				_schedulerJobs.Add(job);
			}
		}

		internal void RemoveSchedulerJob(SchedulerJob job)
		{
			lock (_lockList)
			{
				for (int i = _schedulerJobs.Count - 1; i >= 0; i--)
				{
					var schedulerJob = _schedulerJobs[i];
					// A null job matches nothing, and only the first hit counted from the end is
					// removed.
					if (job != null && schedulerJob == job)
					{
						_schedulerJobs.RemoveAt(i);
						return;
					}
				}
			}
		}

		internal void ClearAllSchedulerJobs()
		{
			lock (_lockList)
			{
				// Walking from the end keeps the indexes still to visit valid if a job's Dispose
				// removes it from the list; the same thread can do that inside this lock because
				// C# lock is reentrant.
				for (int i = _schedulerJobs.Count - 1; i >= 0; i--)
				{
					var schedulerJob = _schedulerJobs[i];
					try
					{
						schedulerJob?.Dispose();
					}
					catch (Exception exception)
					{
						// A failing Dispose is logged, and the loop goes on with the next job.
						torverex.Logging.Error("Script error when disposing a script job:\n" + exception.Message + "\n" + exception.Source + "\n" + exception.StackTrace, false);
					}
				}
			}
		}

		/// <summary>
		/// Listeners of BeforeShutDownScripting are notified while the jobs are still registered,
		/// and the jobs are disposed afterwards even if a listener threw.
		/// </summary>
		private void HandleBeforeShutDownScripting(object sender, EventArgs e)
		{
			try
			{
				// raise event
				BeforeShutDownScripting?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception exception)
			{
				torverex.Logging.Fatal("Fatal script error on Scheduler: BeforeShutDownScripting():\n" + exception.Message + "\n" + exception.Source + "\n" + exception.StackTrace, false);
			}

			ClearAllSchedulerJobs();
		}


		#region Scheduler job sub-classes
		//---------------------------------------------------

		internal sealed class ActionSchedulerJob : SchedulerJob, IActionSchedulerJob
		{
			#region Create + Cleanup

			internal ActionSchedulerJob(string identifier)
				: base(identifier)
			{
				// Default wait of 1000 ms between cycles, passed through the same correction as
				// any value a script sets.
				SchedulerWaitTimeInMilliseconds = 1000;
			}

			#endregion

			#region Scheduling overrides

			private Action<IActionSchedulerJob> _onStartingAction;
			private Action<IActionSchedulerJob> _onStoppingAction;
			private Action<IActionSchedulerJob> _onSchedulingAction;
			private int _schedulerTimeoutInMilliseconds;

			//---------------------------------------------------

			public int SchedulerWaitTimeInMilliseconds
			{
				get { return _schedulerTimeoutInMilliseconds; }
				set { _schedulerTimeoutInMilliseconds = CorrectSchedulingWaitTime(value); }
			}

			//---------------------------------------------------

			public override void OnScheduling(out int waitTimeInMilliseconds)
			{
				// The action runs before the wait time is read, so a script that changes
				// SchedulerWaitTimeInMilliseconds inside it changes the wait reported for this
				// cycle.
				InvokeOnSchedulingAction();
				waitTimeInMilliseconds = SchedulerWaitTimeInMilliseconds;
			}

			public void OnScheduling(Action<IActionSchedulerJob> onSchedulingAction)
			{
				_onSchedulingAction = onSchedulingAction;
			}

			public void OnStarting(Action<IActionSchedulerJob> onStartingAction)
			{
				_onStartingAction = onStartingAction;
			}

			public void OnStopping(Action<IActionSchedulerJob> onStoppingAction)
			{
				_onStoppingAction = onStoppingAction;
			}

			#endregion

			#region Internal

			protected override void OnStarting()
			{
				// Base start logic runs before the script's start action; OnStopping uses the
				// reverse order and runs the script's action before the base stop logic.
				base.OnStarting();
				InvokeOnStartingAction();
			}

			protected override void OnStopping()
			{
				InvokeOnStoppingAction();
				base.OnStopping();
			}

			private void InvokeOnSchedulingAction()
			{
				_onSchedulingAction?.Invoke(this);
			}

			private void InvokeOnStartingAction()
			{
				_onStartingAction?.Invoke(this);
			}

			private void InvokeOnStoppingAction()
			{
				_onStoppingAction?.Invoke(this);
			}

			#endregion
		}
		//---------------------------------------------------
		#endregion
	}
}
