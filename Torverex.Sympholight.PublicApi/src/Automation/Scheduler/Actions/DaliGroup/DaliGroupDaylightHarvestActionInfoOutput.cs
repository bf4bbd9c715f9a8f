using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupDaylightHarvestAction"/> with its information. 
/// </summary>
public class DaliGroupDaylightHarvestActionInfoOutput : MainActionInfoOutput, IDaliGroupDaylightHarvestActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupDaylightHarvestActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupDaylightHarvestAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupDaylightHarvestAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupDaylightHarvestActionInfoOutput(DaliGroupDaylightHarvestAction daliGroupDaylightHarvestAction, ActionExecutionType actionExecutionType)
        : base(daliGroupDaylightHarvestAction, actionExecutionType)
    {
        // Mirrors the input type field for field. A setting added to the action must be copied
        // here too, or it will read as zero or false in responses.
        this.DaliGroupIdentifier = daliGroupDaylightHarvestAction.DaliGroupIdentifier;
        this.TargetValue = daliGroupDaylightHarvestAction.TargetValue;
        // The ramp flag and gradient are copied on their own, just as in the input type.
        this.IsRamp = daliGroupDaylightHarvestAction.IsRamp;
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
