using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupOffAction"/> with its information. 
/// </summary>
public class DaliGroupOffActionInfoOutput : MainActionInfoOutput, IDaliGroupOffActionParams, IMainActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupOffActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupOffAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupOffAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupOffActionInfoOutput(DaliGroupOffAction daliGroupOffAction, ActionExecutionType actionExecutionType)
        : base(daliGroupOffAction, actionExecutionType)
    {
        // Only the group identifier is specific to off actions; the base constructor fills the
        // rest of the response.
        this.DaliGroupIdentifier = daliGroupOffAction.DaliGroupIdentifier;
    }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
}
