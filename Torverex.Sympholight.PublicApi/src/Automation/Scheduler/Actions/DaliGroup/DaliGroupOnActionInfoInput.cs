using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupOnAction"/> with its information. 
/// </summary>
public class DaliGroupOnActionInfoInput : MainActionInfoInput, IDaliGroupOnActionParams, IMainActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupOnActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupOnAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupOnAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupOnActionInfoInput(DaliGroupOnAction daliGroupOnAction, ActionExecutionType actionExecutionType)
        : base(daliGroupOnAction, actionExecutionType)
    {
        // An on action carries no settings besides its group, so the identifier is the only value
        // copied beyond the base fields.
        this.DaliGroupIdentifier = daliGroupOnAction.DaliGroupIdentifier;
    }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
}
