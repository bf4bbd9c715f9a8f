using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="DaliGroupColorHslAction"/> to create.
/// </summary>
public class DaliGroupColorHslActionInfo : MainActionInfo
{
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupColorHslAction.Hue"/>
    /// </summary>
    public int Hue { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupColorHslAction.Saturation"/>
    /// </summary>
    public int Saturation { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupColorHslAction.Luminance"/>
    /// </summary>
    public int Luminance { get; set; }
}
