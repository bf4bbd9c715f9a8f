namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Direction of the DALI frame.
	/// </summary>
	public enum SignalDirection
	{
		/// <summary>
		/// No direction set.
		/// </summary>
		None,
		/// <summary>
		/// Send frame to controller.
		/// </summary>
		ToController,
		/// <summary>
		/// Send frame to DALI engine.
		/// </summary>
		ToEngine,
	}
}
