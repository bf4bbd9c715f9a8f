using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Sequence
{
	/// <summary>
	/// Sequence action parameters.
	/// </summary>
	interface ISequenceActionParams
	{
		/// <summary>
		/// Gets or sets the play state for the sequence.
		/// </summary>
		SequenceActionType? PlayState { get; set; }
		/// <summary>
		/// Gets or sets the sequence identifier.
		/// </summary>
		Guid? SequenceIdentifier { get; set; }
	}
}
