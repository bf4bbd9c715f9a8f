using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="SequenceAction"/> to create.
/// </summary>
public class SequenceActionInfo : MainActionInfo
{
    /// <summary>
    /// Represents the <seealso cref="SequenceAction.ActionType"/>
    /// </summary>
    public SequenceActionType? ActionType { get; set; }

    /// <summary>
    /// Represents the <seealso cref="SequenceAction.SequenceIdentifier"/>
    /// </summary>
    public Guid? SequenceIdentifier { get; set; }
}
