using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group brightness action parameters.
	/// </summary>
	interface IDaliGroupBrightnessActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
		/// <summary>
		/// Gets or sets the light brightness (0 - 100).
		/// </summary>
		int BrightLevel { get; set; }
	}
}
