using Torverex.DistributedData;
using Torverex.Model.Dali;

namespace Torverex.Automation.DaliGroups;

/// <summary>
/// Represents an implementation of a DALI group for API access within a distributed data context.
/// </summary>
/// <param name="owner">
/// The distributed repository that owns this DALI group implementation instance.
/// </param>
/// <param name="type">
/// The type of the DALI group implementation instance.
/// </param>
/// <param name="identifier">
/// The unique identifier for the DALI group implementation instance.
/// </param>
public class ApiDaliGroupImplementation(DistributedRepository owner, string type, string identifier) 
    : DaliGroup(owner, type, identifier)
{
}
