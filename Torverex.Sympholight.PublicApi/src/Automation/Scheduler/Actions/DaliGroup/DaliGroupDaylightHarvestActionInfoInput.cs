using Torverex.Model.Automation.Actions;
using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupDaylightHarvestAction"/> with its information. 
/// </summary>
public class DaliGroupDaylightHarvestActionInfoInput : MainActionInfoInput, IDaliGroupDaylightHarvestActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupDaylightHarvestActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupDaylightHarvestAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupDaylightHarvestAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupDaylightHarvestActionInfoInput(DaliGroupDaylightHarvestAction daliGroupDaylightHarvestAction, ActionExecutionType actionExecutionType)
        : base(daliGroupDaylightHarvestAction, actionExecutionType)
    {
        // The base constructor handles the shared fields, and this body copies the four
        // daylight-harvest settings. A null action throws when its identifier is read.
        this.DaliGroupIdentifier = daliGroupDaylightHarvestAction.DaliGroupIdentifier;
        this.TargetValue = daliGroupDaylightHarvestAction.TargetValue;
        // IsRamp and RampGradient are copied on their own; nothing here links them, so a gradient
        // is kept even when ramping is off.
        this.IsRamp = daliGroupDaylightHarvestAction.IsRamp;
        // TargetValue and RampGradient are doubles copied exactly, with no rounding or range
        // check.
        this.RampGradient = daliGroupDaylightHarvestAction.RampGradient;
    }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupDaylightHarvestAction.TargetValue"/>
    /// </summary>
    public double TargetValue { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupDaylightHarvestAction.IsRamp"/>
    /// </summary>
    public bool IsRamp { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupDaylightHarvestAction.RampGradient"/>
    /// </summary>
    public double RampGradient { get; set; }
}
