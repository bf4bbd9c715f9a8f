using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group color HSL action parameters.
	/// </summary>
	interface IDaliGroupColorHslActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
		/// <summary>
		/// Gets or sets the hue.
		/// </summary>
		int Hue { get; set; }
		/// <summary>
		/// Gets or sets the saturation.
		/// </summary>
		int Saturation { get; set; }
		/// <summary>
		/// Gets or sets the luminance.
		/// </summary>
		int Luminance { get; set; }
	}
}
