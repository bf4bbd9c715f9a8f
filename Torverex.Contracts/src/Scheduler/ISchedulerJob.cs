using System;

namespace Torverex.Contracts.Scheduler;

/// <summary>
/// Jobs are disposable, so the owner that created one should dispose it once it is no longer
/// scheduled.
/// </summary>
public interface ISchedulerJob : IDisposable
{
    /// <summary>
    /// Unique identifier of the scheduler job 
    /// </summary>
    string Identifier { get; }

    /// <summary>Indicates if the scheduler job is running</summary>
    bool IsActive { get; }

    /// <summary>
    /// Trigger triggers immediately the process that the scheduler should be handling.
    /// If the scheduler is not currently active, the scheduling should come to an immediate end.
    /// </summary>
    void Trigger();

    /// <summary>
    /// Start is used to use the scheduling of the respective handling and should after the time is reached 
    /// start the action it is in charge of.
    /// </summary>
    void Start();

    /// <summary>
    /// Stop the scheduling of actions.
    /// </summary>
    void Stop();
}
