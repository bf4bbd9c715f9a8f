using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupOnAction"/> with its information. 
/// </summary>
public class DaliGroupOnActionInfoOutput : MainActionInfoOutput, IDaliGroupOnActionParams, IMainActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupOnActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupOnAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupOnAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupOnActionInfoOutput(DaliGroupOnAction daliGroupOnAction, ActionExecutionType actionExecutionType)
        : base(daliGroupOnAction, actionExecutionType)
    {
        // Mirrors the input type; the base constructor covers the shared fields and this adds only
        // the group identifier.
        this.DaliGroupIdentifier = daliGroupOnAction.DaliGroupIdentifier;
    }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
}
