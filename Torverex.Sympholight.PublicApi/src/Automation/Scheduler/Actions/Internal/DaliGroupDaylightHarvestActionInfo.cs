using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="DaliGroupDaylightHarvestAction"/> to create.
/// </summary>
public class DaliGroupDaylightHarvestActionInfo : MainActionInfo
{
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
