using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="DaliGroupColorTemperatureAction"/> to create.
/// </summary>
public class DaliGroupColorTemperatureActionInfo : MainActionInfo
{
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupColorTemperatureAction.Temperature"/>
    /// </summary>
    public int Temperature { get; set; }
}
