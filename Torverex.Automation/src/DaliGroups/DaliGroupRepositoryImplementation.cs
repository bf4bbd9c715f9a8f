using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dali;

namespace Torverex.Automation.DaliGroups;

/// <summary>
/// Represents a repository implementation for managing DALI group entities within an automation context.
/// Provides methods to construct and retrieve DALI group instances, supporting dependency injection and distributed data operations.
/// </summary>
[SingletonService(typeof(DistributedRepository))]
public sealed class DaliGroupRepositoryImplementation(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories) 
    : DaliGroupRepository<ApiDaliGroupImplementation>(instanceRepositoryPool, functionRepositories, false)
{
  
    /// <summary>
    /// Every type string maps to the same group class; the type is only stored.
    /// </summary>
    protected override ApiDaliGroupImplementation Construct(string type, string identifier)
    {
        return new ApiDaliGroupImplementation(this, type, identifier);
    }
}
