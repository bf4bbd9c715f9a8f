/*
 * Keeps the registry of scheduler jobs, keyed by a unique identifier, and tears the jobs down when
 * scripting shuts down. Every read and write of the job list happens under one lock object. When
 * the runtime raises BeforeShutDownScripting, this class raises DisposeSchedulers and then
 * disposes every job. Dispose unsubscribes from the runtime and disposes the jobs too.
 * CreateSchedulerJob only constructs a job; it does not add it to the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Scheduler;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

[ScriptLicenseAttribute(LicenseOptions.Full)]
internal sealed class Scheduler : IScheduler, IDisposable
{
	private readonly object lockObject;

	private readonly List<global::Torverex.Sympholight.Scripting.Api.SchedulerJob> jobs;

	private EventHandler disposeSchedulers;

	internal event EventHandler DisposeSchedulers
	{
		add
		{
			// Lock-free subscribe: the new delegate combines the current one with the handler.
			// CompareExchange publishes it only if no other thread changed the field meanwhile,
			// and otherwise the loop retries with the newer value.
			EventHandler eventHandler = this.disposeSchedulers;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.disposeSchedulers, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler eventHandler = this.disposeSchedulers;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.disposeSchedulers, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public IActionSchedulerJob CreateSchedulerJob(string identifier)
	{
		return new global::Torverex.Sympholight.Scripting.Api.ActionSchedulerJob(identifier);
	}

	public ISchedulerJob GetSchedulerJobByIdentifier(string identifier)
	{
		lock (lockObject)
		{
			foreach (global::Torverex.Sympholight.Scripting.Api.SchedulerJob item in jobs)
			{
				// String == is ordinal and case-sensitive, and the first match wins.
				if (item.Identifier == identifier)
				{
					return item;
				}
			}
		}
		return null;
	}

	public ISchedulerJob[] SchedulerJobs
	{
		get
		{
			lock (lockObject)
			{
				// The snapshot lets callers iterate without holding the lock while jobs are added
				// or removed.
				ISchedulerJob[] array = new ISchedulerJob[jobs.Count];
				for (int i = 0; i < jobs.Count; i++)
				{
					array[i] = jobs[i];
				}
				return array;
			}
		}
	}

	internal Scheduler()
	{
		lockObject = new object();
		jobs = new List<global::Torverex.Sympholight.Scripting.Api.SchedulerJob>();
		IScripting scripting = ScriptingRuntime.Instance;
		if (scripting != null)
		{
			// Removing before adding keeps this instance subscribed at most once.
			scripting.BeforeShutDownScripting -= On_Scripting_BeforeShutDownScripting;
			scripting.BeforeShutDownScripting += On_Scripting_BeforeShutDownScripting;
		}
	}

	public void Dispose()
	{
		IScripting scripting = ScriptingRuntime.Instance;
		if (scripting != null)
		{
			scripting.BeforeShutDownScripting -= On_Scripting_BeforeShutDownScripting;
		}
		KillAllSchedulers();
	}

	internal void Add(global::Torverex.Sympholight.Scripting.Api.SchedulerJob job)
	{
		lock (lockObject)
		{
			foreach (global::Torverex.Sympholight.Scripting.Api.SchedulerJob item in jobs)
			{
				// A duplicate identifier throws, and the list is left unchanged.
				if (item.Identifier == job.Identifier)
				{
					throw new IdentifierNotUniqueException(EncryptedStrings.Get(1767) + job.Identifier + EncryptedStrings.Get(1846));
				}
			}
			jobs.Add(job);
		}
	}

	internal void Remove(global::Torverex.Sympholight.Scripting.Api.SchedulerJob job)
	{
		lock (lockObject)
		{
			for (int num = jobs.Count - 1; num >= 0; num--)
			{
				global::Torverex.Sympholight.Scripting.Api.SchedulerJob schedulerJob = jobs[num];
				// Matching is by reference, so a null job or another job with the same identifier
				// removes nothing.
				if (job != null && schedulerJob == job)
				{
					jobs.RemoveAt(num);
					break;
				}
			}
		}
	}

	internal void KillAllSchedulers()
	{
		lock (lockObject)
		{
			// Each job is disposed inside its own try, so a failing Dispose is logged as an error
			// and the remaining jobs are still disposed.
			for (int num = jobs.Count - 1; num >= 0; num--)
			{
				global::Torverex.Sympholight.Scripting.Api.SchedulerJob schedulerJob = jobs[num];
				try
				{
					if (schedulerJob != null)
					{
						schedulerJob.Dispose();
					}
				}
				catch (Exception exception)
				{
					torverex.Logging.Error(EncryptedStrings.Get(2004) + exception.Message + EncryptedStrings.Get(2089) + exception.Source + EncryptedStrings.Get(2089) + exception.StackTrace, false);
				}
			}
		}
	}

	private void On_Scripting_BeforeShutDownScripting(object sender, EventArgs e)
	{
		try
		{
			EventHandler eventHandler = this.disposeSchedulers;
			// Subscriber exceptions are logged as fatal, and the jobs are still disposed
			// afterwards.
			eventHandler?.Invoke(this, EventArgs.Empty);
		}
		catch (Exception exception)
		{
			torverex.Logging.Fatal(EncryptedStrings.Get(2092) + exception.Message + EncryptedStrings.Get(2089) + exception.Source + EncryptedStrings.Get(2089) + exception.StackTrace, false);
		}
		KillAllSchedulers();
	}
}
