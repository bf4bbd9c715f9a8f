namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions
{
	/// <summary>
	/// Main DALI group brightness action parameters.
	/// </summary>
	public interface IMainActionParams
	{
		/// <summary>
		/// Gets or sets the execution type.
		/// </summary>
		ActionExecutionType ActionExecutionType { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		string Name { get; set; }
	}
}
