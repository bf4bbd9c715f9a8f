using System;

namespace Torverex.Contracts.Scheduler;

/// <summary>
/// Handlers are registered through methods rather than events, so this contract gives no way to
/// unregister one.
/// </summary>
public interface IActionSchedulerJob : ISchedulerJob
{
    /// <summary>
    /// Indicates how many milliseconds the scheduler should wait until it is trying to detected the next change in the executed action.
    /// </summary>
    int SchedulerWaitTimeInMilliseconds { get; set; }

    /// <summary>
    /// An event that is raised before the scheduler job is starting
    /// </summary>
    /// <param name="onStartingAction">An action that will be called if the job is starting.</param>
    void OnStarting(Action<IActionSchedulerJob> onStartingAction);

    /// <summary>
    /// An event that is raised in the scheduling cycle if the next item is scheduled.
    /// </summary>
    /// <param name="onScheduling">An action that will be called if the job is in the scheduling state.</param>
    void OnScheduling(Action<IActionSchedulerJob> onScheduling);

    /// <summary>
    /// An event that is raised before the scheduler job is stopping 
    /// </summary>
    /// <param name="onStoppingAction">An action that will be called if the job is stopping</param>
    void OnStopping(Action<IActionSchedulerJob> onStoppingAction);
}
