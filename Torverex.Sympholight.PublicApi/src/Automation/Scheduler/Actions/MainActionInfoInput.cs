using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions;

/// <summary>
/// This class represents the <seealso cref="IMainActionParams"/> that every action input shares.
/// </summary>
public class MainActionInfoInput : IMainActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public MainActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="MainAction"/> as parameter
    /// </summary>
    /// <param name="mainAction">The action whose shared fields are copied.</param>
    /// <param name="actionExecutionType">Whether the action runs at the begin or the end of its event.</param>
    public MainActionInfoInput(MainAction mainAction, ActionExecutionType actionExecutionType)
    {
        this.ActionExecutionType = actionExecutionType;
        this.Name = mainAction.Name;
        this.Description = mainAction.Description;
    }

    /// <summary>
    /// Represents the execution type (begin or end list of the event).
    /// </summary>
    public ActionExecutionType ActionExecutionType { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Description"/>
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Name"/>
    /// </summary>
    public string Name { get; set; }
}
