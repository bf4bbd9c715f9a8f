using System.ComponentModel;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions
{
	/// <summary>
	/// Possible execution types for actions.
	/// </summary>
	public enum ActionExecutionType
	{
		/// <summary>
		/// Begin.
		/// </summary>
		[Description("Begin")]
		Begin = 1,

		/// <summary>
		/// End.
		/// </summary>
		[Description("End")]
		End = 2
	}
}
