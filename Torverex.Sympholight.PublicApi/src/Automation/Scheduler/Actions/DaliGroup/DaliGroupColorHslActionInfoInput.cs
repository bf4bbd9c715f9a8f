using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupColorHslAction"/> with its information. 
/// </summary>
public class DaliGroupColorHslActionInfoInput : MainActionInfoInput, IDaliGroupColorHslActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupColorHslActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupColorHslAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupColorHslAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupColorHslActionInfoInput(DaliGroupColorHslAction daliGroupColorHslAction, ActionExecutionType actionExecutionType)
        : base(daliGroupColorHslAction, actionExecutionType)
    {
        // The base constructor handles the shared action fields, and this body copies the group
        // identifier and the three colour components. Passing a null action fails on the first
        // property read.
        this.DaliGroupIdentifier = daliGroupColorHslAction.DaliGroupIdentifier;
        // Hue, saturation and luminance are copied as ints without validation or conversion, so
        // their ranges and units are whatever the action defines.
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
