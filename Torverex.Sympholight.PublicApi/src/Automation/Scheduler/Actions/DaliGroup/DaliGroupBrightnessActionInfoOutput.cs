using Torverex.Model.Automation.Actions;
using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupBrightnessAction"/> with its information. 
/// </summary>
public class DaliGroupBrightnessActionInfoOutput : MainActionInfoOutput, IDaliGroupBrightnessActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupBrightnessActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupBrightnessAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupBrightnessAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupBrightnessActionInfoOutput(DaliGroupBrightnessAction daliGroupBrightnessAction, ActionExecutionType actionExecutionType)
        : base(daliGroupBrightnessAction, actionExecutionType)
    {
        // Mirrors the input type: the base constructor fills the shared action fields and this
        // body copies the group-specific ones. Keep both types in step when a field is added to
        // the action.
        this.DaliGroupIdentifier = daliGroupBrightnessAction.DaliGroupIdentifier;
        // The level is passed through unchanged; no clamping happens in this response type.
        this.BrightLevel = daliGroupBrightnessAction.BrightLevel;
    }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBrightnessAction.BrightLevel"/>
    /// </summary>
    public int BrightLevel { get; set; }
}
