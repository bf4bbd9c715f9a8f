using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Dali;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Linq;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents an action implementation for setting the color temperature of a DALI group as a scheduled job.
/// </summary>
/// <param name="owner">The distributed repository that owns this DALI group.</param>
/// <param name="type">The type of the action implementation.</param>
/// <param name="identifier">The unique identifier for the action implementation.</param>
/// <param name="loggerFactory">The logger factory for creating the action logger.</param>
/// <param name="daliGroupRepository">The optional DALI group repository used to control DALI groups.</param>
public class DaliGroupColorTemperatureActionImplementation(DistributedRepository owner, string type, string identifier, ILoggerFactory loggerFactory, 
    DaliGroupRepositoryImplementation? daliGroupRepository) 
    : DaliGroupColorTemperatureAction(owner, type, identifier), IJob
{

    private readonly ILogger _logger = loggerFactory.CreateLogger("DaliGroupColorTemperatureAction");
    private DaliGroupRepositoryImplementation? _daliGroupRepository = daliGroupRepository;


    /// <summary>
    /// Executes the scheduled action to set the color temperature of the specified DALI group.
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
                // The temperature is logged before validation, so a logged run may still send
                // nothing.
                _logger.Log(LogLevel.Information, $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Action: Color Temperature (Kelvin) - {this.Temperature}");

                this.ExecuteColorTemperature(daliGroup);
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
            }
        }

        return Task.CompletedTask;
    }


    /// <summary>
    /// Sets the color temperature of the specified DALI group according to the configured value.
    /// </summary>
    /// <param name="daliGroup">The DALI group to control.</param>
    private void ExecuteColorTemperature(DaliGroup daliGroup)
    {
        // Temperature is in kelvin and accepted from 2000 to 20000 inclusive; e.g. 1800 is skipped
        // without a log entry.
        int targetTemp = this.Temperature;

        // Validate the target temperature before proceeding
        if (targetTemp < 2000 || targetTemp > 20000)
        {
            return;
        }

        // Execute the color temperature command
        daliGroup.ExecCmdColorTemperature(targetTemp);
    }
}
