using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// An action of an event with its object type, as the event's action list (hyperlink actions) shows it.
/// </summary>
public class MainActionInfoOutputEx : MainActionInfoOutput
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public MainActionInfoOutputEx() { }

    /// <summary>
    /// Constructor with <seealso cref="MainAction"/> as parameter
    /// </summary>
    /// <param name="mainAction">The action.</param>
    /// <param name="actionExecutionType">Whether the action runs at the begin or the end of its event.</param>
    public MainActionInfoOutputEx(MainAction mainAction, ActionExecutionType actionExecutionType)
        : base(mainAction, actionExecutionType)
    {
        this.ObjectType = mainAction.Type;
        this.Position = mainAction.Position;
    }

    /// <summary>
    /// Represents the object type of the action (for example "SequenceAction" or "DaliGroupOnAction").
    /// </summary>
    public string ObjectType { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Position"/>
    /// </summary>
    public int Position { get; set; }
}
