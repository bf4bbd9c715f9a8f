using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupBrightnessAction"/> with its information. 
/// </summary>
public class DaliGroupBrightnessActioninfoInput : MainActionInfoInput, IDaliGroupBrightnessActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupBrightnessActioninfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupBrightnessAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupBrightnessAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupBrightnessActioninfoInput(DaliGroupBrightnessAction daliGroupBrightnessAction, ActionExecutionType actionExecutionType)
        : base(daliGroupBrightnessAction, actionExecutionType)
    {
        // The constructor copies only the group identifier and brightness level here; fields
        // common to all actions are filled by the base constructor. A null action throws when its
        // properties are read.
        this.DaliGroupIdentifier = daliGroupBrightnessAction.DaliGroupIdentifier;
        // BrightLevel is copied as an int with no range check, so any bounds must be enforced
        // where the action is built or executed.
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
