using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The fields shared by every action that the scheduler controller hands to <see cref="ActionsRepository"/> for creation.
/// </summary>
public abstract class MainActionInfo
{
    /// <summary>
    /// Represents the identifier of the action; an existing identifier rebuilds that action.
    /// </summary>
    public Guid Identifier { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Name"/>
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Description"/>
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Represents the <seealso cref="MainAction.Position"/>
    /// </summary>
    public int Position { get; set; }
}
