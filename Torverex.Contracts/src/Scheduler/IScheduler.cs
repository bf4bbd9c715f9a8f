namespace Torverex.Contracts.Scheduler;

/// <summary>
/// Jobs are looked up by a string identifier, which the creating caller is expected to keep unique.
/// </summary>
public interface IScheduler
{
    /// <summary>
    /// Returns a list of all jobs of the scheduler.
    /// </summary>
    ISchedulerJob[] SchedulerJobs { get; }

    /// <summary>
    /// Creates a new action scheduler job which enables to trigger an Action at a scheduled point in time.
    /// </summary>
    /// <param name="identifier">Unique identifier of the scheduler job.</param>
    /// <returns>The created scheduler job instance. </returns>
    IActionSchedulerJob CreateSchedulerJob(string identifier);

    /// <summary>
    /// Get a specific scheduler job.
    /// </summary>
    /// <param name="identifier">The published identifier of a scheduler job.</param>
    /// <returns>The scheduler job if it could be found or null.</returns>
    ISchedulerJob GetSchedulerJobByIdentifier(string identifier);
}
