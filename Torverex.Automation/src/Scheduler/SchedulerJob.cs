using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Microsoft.Extensions.Logging;
using Quartz;


namespace Torverex.Automation.Scheduler;

/// <summary>
/// Represents a scheduler job that implements the IJob interface and performs actions based on the execution
/// context.
/// </summary>
public class SchedulerJob : IJob
{
    public const string SchedulerEventIdentifier = "SchedulerEventIdentifier";

    private readonly AutomationLicenses _licenses;
    private readonly ILogger _logger;
    private readonly ILoggerFactory _loggerFactory;

    private readonly SchedulerEventRepositoryImplementation _schedulerEventRepositories;


    /// <summary>
    /// Initializes a new instance of the SchedulerJob class with the specified logger factory and scheduler event repositories.
    /// </summary>
    /// <param name="loggerFactory">
    /// The factory used to create loggers for logging information about scheduler jobs.
    /// </param>
    /// <param name="schedulerEventRepositories">
    /// The repository containing scheduler events associated with this job.
    /// </param>
    /// <param name="licenses">
    /// The licenses for this job.
    /// </param>
    public SchedulerJob(ILoggerFactory loggerFactory, SchedulerEventRepositoryImplementation schedulerEventRepositories, AutomationLicenses licenses)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _schedulerEventRepositories = schedulerEventRepositories ?? throw new ArgumentNullException(nameof(schedulerEventRepositories));
        _licenses = licenses ?? throw new ArgumentNullException(nameof(licenses));

        _logger = loggerFactory.CreateLogger("SchedulerJob");
    }


    /// <summary>
    /// Executes the specified scheduler job and performs actions based on the job execution context.
    /// </summary>
    /// <param name="context">
    /// The <see cref="IJobExecutionContext"/> containing information about the current job execution.
    /// </param>
    /// <returns>
    /// A task representing the asynchronous operation.
    /// </returns>
    public async Task Execute(IJobExecutionContext context)
    {
        // Licensing is checked up front only to log; the actions themselves are gated separately
        // further down.
        if (!_licenses.IsSchedulerLicensed)
        {
            _logger.Log(LogLevel.Critical, $"---> Scheduler is currently unlicensed. All actions will not be executed. Please consider ordering a license for it.");
        }

        // The identifier is read from the job data map even when unlicensed, so the event lookup
        // and the run logging below still happen without a licence.
        Guid schedulerEventIdentifier = context.JobDetail.JobDataMap.GetGuidValue(SchedulerEventIdentifier);

        SchedulerEvent? schedulerEvent = _schedulerEventRepositories.GetEvent(schedulerEventIdentifier);

        // A missing event ends the run quietly with a warning rather than failing the job, so the
        // trigger keeps its schedule.
        if (schedulerEvent == null)
        {
            _logger.Log(LogLevel.Warning, $"Unable to retrieve scheduler event with identifier '{schedulerEventIdentifier}' for job '{context.JobDetail.Key}'");
            return;
        }

        _logger.Log(LogLevel.Information, $"Job '{schedulerEvent.Name}:{context.Trigger.Key.Name}' is running (current time: {DateTime.UtcNow:r}).");

        IJob[] jobs;

        // The trigger key name picks the action set; any name other than "Begin" or "End" runs
        // nothing but is still logged as a run.
        switch (context.Trigger.Key.Name)
        {
            case "Begin":

                _logger.Log(LogLevel.Information, $"Executing 'begin' actions for scheduler event: '{schedulerEvent.Name}'");

                // Only actions that also implement IJob can run here; other MainAction kinds are
                // dropped without notice.
                jobs = schedulerEvent.BeginActions.Values.Where((MainAction action) => action is IJob).Cast<IJob>().ToArray();

                // An end trigger is only added for events with a duration, and is anchored to the
                // scheduled fire time, not the actual start, so a late begin does not push the end
                // later.
                if (schedulerEvent.Duration != null && context.ScheduledFireTimeUtc != null)
                {
                    ((SchedulerEventImplementation)schedulerEvent).AddEndTrigger(context.ScheduledFireTimeUtc.Value);
                }

                break;

            case "End":

                _logger.Log(LogLevel.Information, $"Executing 'end' actions for scheduler event: '{schedulerEvent.Name}'");

                jobs = schedulerEvent.EndActions.Values.Where((MainAction action) => action is IJob).Cast<IJob>().ToArray();

                break;

            default:
                jobs = [];
                break;
        }

        // Without a licence the end trigger is still added above, so the "End" run still fires and
        // is logged, but executes nothing.
        if (_licenses.IsSchedulerLicensed)
        {
            foreach (IJob job in jobs)
            {
                // Each action runs in turn on the scheduler's context; its returned task is
                // awaited before the next action starts, so this job returns only after all
                // actions have finished.
                await job.Execute(context);
            }
        }

        // A null next fire time means the trigger will not fire again, which is logged as
        // completion.
        DateTimeOffset? nextFireDate = context.NextFireTimeUtc;

        if (nextFireDate.HasValue == false)
        {
            _logger.Log(LogLevel.Information, $"Job '{schedulerEvent.Name}:{context.Trigger.Key.Name}' completed.");
        }
        else
        {
            _logger.Log(LogLevel.Information, $"Job '{schedulerEvent.Name}:{context.Trigger.Key.Name}' scheduled next at {nextFireDate:r}");
        }

        // Logged again at the end so the warning sits next to the run's last log lines.
        if (!_licenses.IsSchedulerLicensed)
        {
            _logger.Log(LogLevel.Critical, $"---> Scheduler is currently unlicensed. All actions will not be executed. Please consider ordering a license for it.");
        }
    }
}
