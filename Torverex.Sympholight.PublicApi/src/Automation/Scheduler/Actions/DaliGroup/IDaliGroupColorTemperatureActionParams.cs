using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group color temperature action parameters.
	/// </summary>
	interface IDaliGroupColorTemperatureActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
		/// <summary>
		/// Gets or sets the color temperature in Kelvin.
		/// </summary>
		int Temperature { get; set; }
	}
}
