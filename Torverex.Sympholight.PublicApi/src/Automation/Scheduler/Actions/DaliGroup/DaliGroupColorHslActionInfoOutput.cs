using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupColorHslAction"/> with its information. 
/// </summary>
public class DaliGroupColorHslActionInfoOutput : MainActionInfoOutput, IDaliGroupColorHslActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupColorHslActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupColorHslAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupColorHslAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupColorHslActionInfoOutput(DaliGroupColorHslAction daliGroupColorHslAction, ActionExecutionType actionExecutionType)
        : base(daliGroupColorHslAction, actionExecutionType)
    {
        // Same mapping as the input type. A colour field added to the action must be copied here
        // too, or responses will report zero for it.
        this.DaliGroupIdentifier = daliGroupColorHslAction.DaliGroupIdentifier;
        // Components are copied one to one; no conversion between colour spaces happens here.
        this.Hue = daliGroupColorHslAction.Hue;
        this.Saturation = daliGroupColorHslAction.Saturation;
        this.Luminance = daliGroupColorHslAction.Luminance;
    }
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
