/*
 * Adapts the scheduler job base class so callers can plug in delegates for start, stop and each
 * scheduling pass instead of subclassing. Each registration method stores one delegate and
 * replaces any earlier one. The lifecycle overrides invoke the delegates with the job itself and
 * skip any that are unset.
 */
using System;
using Torverex.Contracts.Scheduler;
namespace Torverex.Sympholight.Scripting.Api;

internal sealed class ActionSchedulerJob : SchedulerJob, IActionSchedulerJob
{
	private Action<IActionSchedulerJob> onStartingAction;

	private Action<IActionSchedulerJob> onStoppingAction;

	private Action<IActionSchedulerJob> onSchedulingAction;

	private int schedulerWaitTime;

	public int SchedulerWaitTimeInMilliseconds
	{
		get
		{
			return schedulerWaitTime;
		}
		set
		{
			// Every assignment, including the constructor's default, passes through
			// CorrectSchedulingWaitTime, so the stored value can differ from what was set.
			schedulerWaitTime = CorrectSchedulingWaitTime(value);
		}
	}

	public void OnStarting(Action<IActionSchedulerJob> onStartingAction)
	{
		this.onStartingAction = onStartingAction;
	}

	public void OnStopping(Action<IActionSchedulerJob> onStoppingAction)
	{
		this.onStoppingAction = onStoppingAction;
	}

	public void OnScheduling(Action<IActionSchedulerJob> onSchedulingAction)
	{
		this.onSchedulingAction = onSchedulingAction;
	}

	protected override void OnStarting()
	{
		base.OnStarting();
		// The start delegate runs only after the base class has finished starting.
		Starting();
	}

	protected override void OnStopping()
	{
		// The stop delegate runs before the base class stops, while the job is still running.
		Stopping();
		base.OnStopping();
	}

	public override void OnScheduling(out int waitTimeInMilliseconds)
	{
		Scheduling();
		// The wait time is read after the delegate runs, so a delegate that changes it affects the
		// wait after this same pass.
		waitTimeInMilliseconds = SchedulerWaitTimeInMilliseconds;
	}

	private void Scheduling()
	{
		onSchedulingAction?.Invoke(this);
	}

	private void Starting()
	{
		onStartingAction?.Invoke(this);
	}

	private void Stopping()
	{
		onStoppingAction?.Invoke(this);
	}

	internal ActionSchedulerJob(string identifier)
		: base(identifier)
	{
		SchedulerWaitTimeInMilliseconds = 1000;
	}
}
