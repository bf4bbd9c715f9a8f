using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup
{
	/// <summary>
	/// DALI group scene number action parameters.
	/// </summary>
	interface IDaliGroupSceneNumberActionParams
	{
		/// <summary>
		/// Gets or sets the DALI group identifier.
		/// </summary>
		Guid DaliGroupIdentifier { get; set; }
		/// <summary>
		/// Gets or sets the scene number.
		/// </summary>
		int SceneNumber { get; set; }
	}
}
