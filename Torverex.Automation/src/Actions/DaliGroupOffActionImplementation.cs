using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Linq;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents an action implementation for turning off a DALI group as a scheduled job.
/// </summary>
/// <param name="owner">The distributed repository that owns this DALI group.</param>
/// <param name="type">The type of the action implementation instance.</param>
/// <param name="identifier">The unique identifier for the action implementation instance.</param>
/// <param name="loggerFactory">The logger factory for creating the action logger.</param>
/// <param name="daliGroupRepository">The optional DALI group repository used to control DALI groups.</param>
public class DaliGroupOffActionImplementation(DistributedRepository owner, string type, string identifier, ILoggerFactory loggerFactory,
    DaliGroupRepositoryImplementation? daliGroupRepository)
    : DaliGroupOffAction(owner, type, identifier), IJob
{
    private readonly ILogger _logger = loggerFactory.CreateLogger("DaliGroupOffAction");
    private DaliGroupRepositoryImplementation? _daliGroupRepository = daliGroupRepository;


    /// <summary>
    /// Executes the job to turn off the specified DALI group when the scheduled action is triggered.
    /// </summary>
    /// <param name="context">The context of the job execution, which may include scheduling and runtime information.</param>
    /// <returns>A task representing the asynchronous execution operation for the job.</returns>
    public Task Execute(IJobExecutionContext context)
    {
        // Ensure the DaliGroupRepositoryImplementation is initialized properly
        if (_daliGroupRepository == null)
        {
            // Resolved lazily because the repository may not exist when the action is built; once
            // found it is cached in the field.
            _daliGroupRepository = (Owner.Owner.GetRepository<DaliGroupRepositoryImplementation>());
        }

        if (_daliGroupRepository == null)
        {
            _logger.Log(LogLevel.Error, "DaliGroup Repository is null");
        }
        else
        {
            // Groups are matched by comparing the identifier's string form; the first match wins
            // if duplicates exist.
            var daliGroup = _daliGroupRepository.Objects.FirstOrDefault(daliGroup => daliGroup.Identifier == DaliGroupIdentifier.ToString());
            if (daliGroup != null)
            {
                _logger.Log(LogLevel.Information, $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Action: Off");

                // Takes no parameters, so it has no validation step and runs whenever the group is
                // found.
                daliGroup.ExecCmdOff();
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
            }
        }

        return Task.CompletedTask;
    }

}
