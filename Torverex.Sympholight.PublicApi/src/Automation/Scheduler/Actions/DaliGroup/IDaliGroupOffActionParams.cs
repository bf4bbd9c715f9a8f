using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group off action parameters.
	/// </summary>
	interface IDaliGroupOffActionParams: IMainActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
	}
}
