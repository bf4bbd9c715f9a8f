/*
 * Runs as a Quartz job that changes the playback state of one sequence. On each run it finds the
 * sequence whose identifier equals the string form of SequenceIdentifier and maps ActionType onto
 * Play, Stop or Pause. A missing sequence is logged as a warning and the job completes normally.
 */
using Torverex.Automation.Sequences;
using Torverex.Fundamentals.Timing;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Microsoft.Extensions.Logging;
using Quartz;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torverex.Automation.Actions;

public class SequenceActionImplementation : SequenceAction, IJob
{
    private readonly ILogger _logger;
    /// <summary>
    /// Readonly and used as given, with no fallback lookup like the DALI group action's.
    /// </summary>
    private readonly SequenceRepositoryImplementation _sequenceRepository;

    public SequenceActionImplementation(
        DistributedRepository owner,
        string type,
        string identifier,
        ILoggerFactory loggerFactory,
        SequenceRepositoryImplementation sequenceRepository)
        : base(owner, type, identifier)
    {
        _logger = loggerFactory.CreateLogger("SequenceAction");
        _sequenceRepository = sequenceRepository;
    }

    public Task Execute(IJobExecutionContext context)
    {
        var sequence = _sequenceRepository.Objects.FirstOrDefault(sequence => sequence.Identifier == SequenceIdentifier.ToString());
        if (sequence != null)
        {
            _logger.Log(LogLevel.Information,
                $"Job {context.JobDetail.Key}: Sequence '{sequence.DisplayName}' job executing at {DateTime.Now:r} - New state: {ActionType}");

            // Any ActionType outside these three cases is only logged and changes nothing.
            switch (ActionType)
            {
                case SequenceActionType.Play:
                    // The start time is taken from the microsecond counter just before Play is
                    // called.
                    sequence.SetStartTimestamp(HighResolutionCounter.Microseconds);
                    sequence.Play();
                    break;

                case SequenceActionType.Stop:
                    sequence.Stop();
                    break;

                case SequenceActionType.Pause:
                    sequence.Pause();
                    break;
            }
        }
        else
        {
            _logger.Log(LogLevel.Warning, $"Job {context.JobDetail.Key}: Sequence with identifier '{SequenceIdentifier}' not found.");
        }
        return Task.CompletedTask;
    }
}
