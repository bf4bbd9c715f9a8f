using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Dali;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Linq;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents an action implementation for adjusting the brightness of a DALI group as a scheduled job.
/// </summary>
/// <param name="owner">The distributed repository that owns this action implementation instance.</param>
/// <param name="type">The type of the action implementation instance.</param>
/// <param name="identifier">The unique identifier for the action implementation instance.</param>
/// <param name="loggerFactory">The logger factory for creating the action logger.</param>
/// <param name="daliGroupRepository">The optional DALI group repository used to control DALI groups.</param>
public class DaliGroupBrightnessActionImplementation(DistributedRepository owner, string type, string identifier, ILoggerFactory loggerFactory, 
    DaliGroupRepositoryImplementation? daliGroupRepository) 
    : DaliGroupBrightnessAction(owner, type, identifier), IJob
{
    private readonly ILogger _logger = loggerFactory.CreateLogger("DaliGroupBrightnessAction");
    private DaliGroupRepositoryImplementation? _daliGroupRepository = daliGroupRepository;


    /// <summary>
    /// Executes the scheduled action to control a specified DALI group, setting its brightness to the configured level.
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
            // Groups are matched by comparing the identifier's string form, so both sides must
            // format it the same way; the first match wins if duplicates exist.
            var daliGroup = _daliGroupRepository.Objects.FirstOrDefault(daliGroup => daliGroup.Identifier == DaliGroupIdentifier.ToString());
            if (daliGroup != null)
            {
                // Local time is logged here, while the scheduler job logs UTC.
                _logger.Log(LogLevel.Information, $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Actiion: Bright level - {BrightLevel}");

                this.ExecuteLuminance(daliGroup);
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets the lighting level of the specified DALI group according to the configured brightness level.
    /// </summary>
    /// <param name="daliGroup">The DALI group to control.</param>
    private void ExecuteLuminance(DaliGroup daliGroup)
    {
        // Brightness is a percentage; values outside 0 to 100, e.g. 120, are skipped without a log
        // entry, so the run looks successful.
        double targetTemp = this.BrightLevel;

        // Validate the brightness level before proceeding
        if (targetTemp < 0.0 || targetTemp > 100.0)
        {
            return;
        }

        // Execute the luminace command
        daliGroup.ExecCmdLightingLevel(targetTemp);
    }
}
