using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Sequence;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="SequenceAction"/> with its information. 
/// </summary>
public class SequenceActionInfoInput : MainActionInfoInput, ISequenceActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public SequenceActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="SequenceAction"/> as parameter
    /// </summary>
    /// <param name="sequenceAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public SequenceActionInfoInput(SequenceAction sequenceAction, ActionExecutionType actionExecutionType)
        : base(sequenceAction, actionExecutionType)
    {
        this.PlayState = sequenceAction.ActionType;
        this.SequenceIdentifier = sequenceAction.SequenceIdentifier;
    }

    /// <summary>
    /// Represents the <seealso cref="SequenceAction.ActionType"/>
    /// </summary>
    public SequenceActionType? PlayState { get; set; }

    /// <summary>
    /// Represents the <seealso cref="SequenceAction.SequenceIdentifier"/>
    /// </summary>
    public Guid? SequenceIdentifier { get; set; }
}
