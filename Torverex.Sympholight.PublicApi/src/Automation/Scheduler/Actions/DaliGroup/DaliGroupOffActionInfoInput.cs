using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupOffAction"/> with its information. 
/// </summary>
public class DaliGroupOffActionInfoInput : MainActionInfoInput, IDaliGroupOffActionParams, IMainActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupOffActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupOffAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupOffAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupOffActionInfoInput(DaliGroupOffAction daliGroupOffAction, ActionExecutionType actionExecutionType)
        : base(daliGroupOffAction, actionExecutionType)
    {
        // An off action needs only the target group; all other action fields come from the base
        // constructor. A null action throws here.
        this.DaliGroupIdentifier = daliGroupOffAction.DaliGroupIdentifier;
    }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
}
