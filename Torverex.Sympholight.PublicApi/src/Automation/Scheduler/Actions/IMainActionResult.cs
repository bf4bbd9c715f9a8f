using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions
{
	/// <summary>
	/// Main action result.
	/// </summary>
	public interface IMainActionResult : IMainActionParams
	{
		/// <summary>
		/// The unique action identifier.
		/// </summary>
		Guid Identifier { get; set; }
	}
}
