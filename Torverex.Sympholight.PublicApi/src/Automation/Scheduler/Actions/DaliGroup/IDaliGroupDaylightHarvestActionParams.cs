using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group daylight harvesting action parameters.
	/// </summary>
	interface IDaliGroupDaylightHarvestActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
		/// <summary>
		/// Gets or sets the target value.
		/// </summary>
		double TargetValue { get; set; }
		/// <summary>
		/// Gets or sets whether ramping is enabled.
		/// </summary>
		bool IsRamp { get; set; }
		/// <summary>
		/// Gets or sets gradient value.
		/// </summary>
		double RampGradient { get; set; }
	}
}
