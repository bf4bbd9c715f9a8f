using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions;

/// <summary>
/// This class represents the <seealso cref="IMainActionResult"/> that every action output shares.
/// </summary>
public class MainActionInfoOutput : MainActionInfoInput, IMainActionResult
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public MainActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="MainAction"/> as parameter
    /// </summary>
    /// <param name="mainAction">The action whose shared fields are copied.</param>
    /// <param name="actionExecutionType">Whether the action runs at the begin or the end of its event.</param>
    public MainActionInfoOutput(MainAction mainAction, ActionExecutionType actionExecutionType)
        : base(mainAction, actionExecutionType)
    {
        this.Identifier = Guid.Parse(mainAction.Identifier);
    }

    /// <summary>
    /// Represents the identifier of the action.
    /// </summary>
    public Guid Identifier { get; set; }
}
