/*
 * Runs as a Quartz job that recalls a scene on one DALI group. On each run it makes sure it has a
 * group repository, finds the group whose identifier equals the string form of DaliGroupIdentifier
 * and calls its scene-number command with SceneNumber. A missing repository is logged as an error
 * and a missing group as a warning; either way the job completes without throwing.
 */
using Torverex.Automation.DaliGroups;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Dali;
using Microsoft.Extensions.Logging;
using Quartz;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torverex.Automation.Actions;

public class DaliGroupSceneNumberActionImplementation : DaliGroupSceneNumberAction, IJob
{
    private readonly ILogger _logger;
    /// <summary>
    /// Not readonly, so Execute can fill it in later when the constructor was given null.
    /// </summary>
    private DaliGroupRepositoryImplementation _daliGroupRepository;

    public DaliGroupSceneNumberActionImplementation(
        DistributedRepository owner,
        string type,
        string identifier,
        ILoggerFactory loggerFactory,
        DaliGroupRepositoryImplementation daliGroupRepository)
        : base(owner, type, identifier)
    {
        _logger = loggerFactory.CreateLogger("DaliGroupSceneNumberAction");
        _daliGroupRepository = daliGroupRepository;
    }

    public Task Execute(IJobExecutionContext context)
    {
        // Looked up through the owner's owner only while the field is null, then kept for later
        // runs.
        _daliGroupRepository ??= Owner.Owner.GetRepository<DaliGroupRepositoryImplementation>(null);

        if (_daliGroupRepository == null)
        {
            _logger.Log(LogLevel.Error, "DaliGroup Repository is null");
            return Task.CompletedTask;
        }

        // The first group whose identifier matches the string form wins.
        var daliGroup = _daliGroupRepository.Objects.FirstOrDefault(daliGroup => daliGroup.Identifier == DaliGroupIdentifier.ToString());
        if (daliGroup != null)
        {
            _logger.Log(LogLevel.Information,
                $"Job {context.JobDetail.Key}: DaliGroup '{daliGroup.DisplayName}' Layout '{daliGroup.LayoutName}' job executing at {DateTime.Now:r} - Actiion: Scene Number - {SceneNumber}");
            ExecuteSceneNumber(daliGroup);
        }
        else
        {
            _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: DaliGroup with identifier '{DaliGroupIdentifier}' not found.");
        }
        return Task.CompletedTask;
    }

    private void ExecuteSceneNumber(DaliGroup daliGroup)
    {
        var number = SceneNumber;
        // Scene numbers of 15 and above are dropped without a command or log entry.
        if(number >= 15) return;
        daliGroup.ExecCmdSceneNumber(number);

    }
}
