using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupColorTemperatureAction"/> with its information. 
/// </summary>
public class DaliGroupColorTemperatureActionInfoInput : MainActionInfoInput, IDaliGroupColorTemperatureActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupColorTemperatureActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupColorTemperatureAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupColorTemperatureAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupColorTemperatureActionInfoInput(DaliGroupColorTemperatureAction daliGroupColorTemperatureAction, ActionExecutionType actionExecutionType)
        : base(daliGroupColorTemperatureAction, actionExecutionType)
    {
        // The base constructor sets the shared action fields, and this body copies the group
        // identifier and the colour temperature. A null action throws on the first property
        // access.
        this.DaliGroupIdentifier = daliGroupColorTemperatureAction.DaliGroupIdentifier;
        // Temperature is copied as an int without a range check, so its unit and limits come from
        // the action.
        this.Temperature = daliGroupColorTemperatureAction.Temperature;
    }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupColorTemperatureAction.Temperature"/>
    /// </summary>
    public int Temperature { get; set; }
}
