using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupColorTemperatureAction"/> with its information. 
/// </summary>
public class DaliGroupColorTemperatureActionInfoOutput : MainActionInfoOutput, IDaliGroupColorTemperatureActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupColorTemperatureActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupColorTemperatureAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupColorTemperatureAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupColorTemperatureActionInfoOutput(DaliGroupColorTemperatureAction daliGroupColorTemperatureAction, ActionExecutionType actionExecutionType)
        : base(daliGroupColorTemperatureAction, actionExecutionType)
    {
        // Mirrors the input type. Keep the two copies in step so a round trip through input and
        // output keeps the temperature.
        this.DaliGroupIdentifier = daliGroupColorTemperatureAction.DaliGroupIdentifier;
        // The value is passed through unchanged; nothing here clamps or converts it.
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
