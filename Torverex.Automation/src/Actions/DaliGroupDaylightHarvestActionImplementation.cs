using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Dali;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Linq;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents an action implementation for executing daylight harvest commands on a DALI group as part of a scheduled job.
/// </summary>
/// <param name="owner">The distributed repository that owns this DALI group.</param>
/// <param name="type">The type of the action implementation.</param>
/// <param name="identifier">The unique identifier for the action implementation.</param>
/// <param name="loggerFactory">The logger factory for creating the action logger.</param>
/// <param name="daliGroupRepository">The DALI group repository used to control DALI groups.</param>
public class DaliGroupDaylightHarvestActionImplementation(DistributedRepository owner, string type, string identifier, ILoggerFactory loggerFactory, 
    DaliGroupRepositoryImplementation? daliGroupRepository) 
    : DaliGroupDaylightHarvestAction(owner, type, identifier), IJob
{
    private readonly ILogger _logger = loggerFactory.CreateLogger("DaliGroupDaylightHarvestAction");
    private DaliGroupRepositoryImplementation? _daliGroupRepository = daliGroupRepository;


    /// <summary>
    /// Executes the scheduled daylight harvest action on the configured DALI group.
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
                // Unlike the other actions, target value, ramp flag and gradient are passed on
                // unchecked, so range handling rests with the group.
                _logger.Log(LogLevel.Information, $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Actiion: Daylight Harvest - {this.TargetValue}, {this.IsRamp}, {this.RampGradient}");

                this.ExecuteDaylightHarvest(daliGroup);
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
            }
        }

        return Task.CompletedTask;
    }


    /// <summary>
    /// Sets the daylight harvest parameters on the specified DALI group according to the configured action settings.
    /// </summary>
    /// <param name="daliGroup">The DALI group on which to execute the daylight harvest command.</param>
    private void ExecuteDaylightHarvest(DaliGroup daliGroup)
    {
        // Execute the daylight harvest command on the specified DALI group
        daliGroup.ExecCmdDaylightHarvest(this.TargetValue, this.IsRamp, this.RampGradient);
    }
}
