using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Dali;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Linq;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents an action implementation for setting the color of a DALI group using hue, saturation, and luminance (HSL) values,
/// as a scheduled job.
/// </summary>
/// <param name="owner">The distributed repository that owns the DALI group.</param>
/// <param name="type">The type of the action implementation instance.</param>
/// <param name="identifier">The unique identifier for the action implementation instance.</param>
/// <param name="loggerFactory">The logger factory for creating the action logger.</param>
/// <param name="daliGroupRepository">The optional DALI group repository used to control DALI groups.</param>
public class DaliGroupColorHslActionImplementation(DistributedRepository owner, string type, string identifier, ILoggerFactory loggerFactory, 
    DaliGroupRepositoryImplementation? daliGroupRepository) 
    : DaliGroupColorHslAction(owner, type, identifier), IJob
{

    private readonly ILogger _logger = loggerFactory.CreateLogger("DaliGroupColorHslAction");
    private DaliGroupRepositoryImplementation? _daliGroupRepository = daliGroupRepository;


    /// <summary>
    /// Executes the scheduled action to set the HSL color of the specified DALI group.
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
                // The configured values are logged before validation, so a logged run may still
                // send nothing.
                _logger.Log(LogLevel.Information, $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Actiion: Color Hsl - {this.Hue}, {this.Saturation}, {this.Luminance}");

                this.ExecueHsl(daliGroup);
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
            }
        }

        return Task.CompletedTask;
    }


    /// <summary>
    /// Sets the HSL color of the specified DALI group according to the configured hue, saturation, and luminance values.
    /// </summary>
    /// <param name="daliGroup">The DALI group to control.</param>
    private void ExecueHsl(DaliGroup daliGroup)
    {
        // Validate the hue, saturation, and luminance values before proceeding
        int hue = this.Hue;
        // Hue is in degrees, 0 to 360 inclusive; saturation and luminance are percentages. One
        // out-of-range value, e.g. saturation 101, skips the whole command without a log entry.
        int saturation = this.Saturation;
        int luminance = this.Luminance;
        if (hue < 0 || hue > 360 || saturation < 0 || saturation > 100 || luminance < 0 || luminance > 100)
        {
            return;
        }

        // Execute the HSL color command
        daliGroup.ExecCmdColorHsl(hue, saturation, luminance);
    }
}
