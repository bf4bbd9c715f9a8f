using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="DaliGroupBrightnessAction"/> to create.
/// </summary>
public class DaliGroupBrightnessActionInfo : MainActionInfo
{
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupBrightnessAction.BrightLevel"/>
    /// </summary>
    public int BrightLevel { get; set; }
}
