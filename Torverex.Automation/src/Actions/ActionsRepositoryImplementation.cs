/*
 * Builds the concrete action objects that the shared data layer asks for by type name. At
 * construction the class subscribes to option changes, records the current options, and takes the
 * sequence and DALI group repositories from the instance pool. Construct hands each action this
 * repository as owner, the logger factory and the repository it controls. Dispose ends the option
 * subscription.
 */
using Torverex.Automation.DaliGroups;
using Torverex.Automation.Sequences;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Actions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.Automation.Actions;

/// <summary>
/// Represents a repository implementation for managing main action entities within the automation context.
/// Provides methods for constructing main action instances and manages related dependencies and configuration options.
/// </summary>
[SingletonService(typeof(ActionsRepositoryImplementation), typeof(DistributedRepository))]
public class ActionsRepositoryImplementation : ActionsRepository<MainAction>, IDisposable
{
    private readonly ILoggerFactory? _loggerFactory;
    /// <summary>
    /// Handle returned by OnChange; while it is alive, every option change calls ReloadOptions.
    /// </summary>
    private readonly IDisposable? _optionsReloadToken;
    private ActionsOptions _options;

    private readonly SequenceRepositoryImplementation? _sequenceRepository;
    private readonly DaliGroupRepositoryImplementation? _daliGroupRepository;

    public ActionsRepositoryImplementation(ILoggerFactory loggerFactory, InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, 
        IOptionsMonitor<ActionsOptions> options) 
        : base(instanceRepositoryPool, functionRepositories)
    {
        _loggerFactory       = loggerFactory;
        // ReloadOptions is an instance method, so the subscription is made here, not in a field initializer.
        _optionsReloadToken  = options.OnChange(ReloadOptions);
        // Holds the value in force at construction until a later change replaces it through
        // ReloadOptions.
        _options             = options.CurrentValue;
        _sequenceRepository  = instanceRepositoryPool.GetRepository<SequenceRepositoryImplementation>();
        // Either lookup may give null; the DALI group actions then retry the lookup through their
        // owner each time they execute.
        _daliGroupRepository = instanceRepositoryPool.GetRepository<DaliGroupRepositoryImplementation>();
    }

    public void Dispose()
    {
        // Stops ReloadOptions callbacks; the null-conditional keeps a repeated Dispose harmless.
        _optionsReloadToken?.Dispose();
    }

    /// <summary>
    /// Returns null for any type it does not know, so callers must handle a missing action.
    /// </summary>
    protected override MainAction? Construct(string type, string identifier)
    {
        // Matching is exact and case-sensitive: "DaliGroupOnAction" builds the on action, while
        // "daligrouponaction" falls through to default.
        switch (type)
        {
            case "SequenceAction":
                return new SequenceActionImplementation(this, type, identifier, _loggerFactory!, _sequenceRepository);

            case "DaliGroupOnAction":
                return new DaliGroupOnActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupOffAction":
                return new DaliGroupOffActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupSceneNumberAction":
                return  new DaliGroupSceneNumberActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupBrightnessAction":
                return new DaliGroupBrightnessActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupColorHslAction":
                return new DaliGroupColorHslActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupColorTemperatureAction":
                return new DaliGroupColorTemperatureActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            case "DaliGroupDaylightHarvestAction":
                return new DaliGroupDaylightHarvestActionImplementation(this, type, identifier, _loggerFactory!, _daliGroupRepository);

            default:
                return null;
        }
    }

    private void ReloadOptions(ActionsOptions options)
    {
        // Replaces the whole options object; no fields are merged.
        _options = options;
    }
}
