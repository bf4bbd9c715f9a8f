namespace Torverex.Contracts.Internal.Engine
{
	/// <summary>
	/// The state of one engine frame as it passes the update, render and output stages; the
	/// stages keep their data in it as details.
	/// </summary>
	public interface IStageState
	{
		/// <summary>
		/// Gets or sets the time at which the frame is output.
		/// </summary>
		long OutputTime { get; set; }

		/// <summary>
		/// Adds the detail under its key, replacing a detail with the same key.
		/// </summary>
		void SetDetail( IStageStateDetail detail );

		/// <returns>True if a detail with the key was removed.</returns>
		bool DeleteDetail( object key );

		/// <returns>The detail with the key, null if there is none.</returns>
		IStageStateDetail FindDetail( object key );
	}
}
