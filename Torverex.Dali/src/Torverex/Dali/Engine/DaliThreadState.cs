using System.Threading;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// State of the engine thread.
	/// </summary>
	public enum DaliThreadState
	{
		/// <summary>
		/// Thread default start state. No scan process is running.
		/// Important: This is always the first state.
		/// </summary>
		BeforeExecute,
		/// <summary>
		/// Scan thread is running.
		/// </summary>
		Executing,
		/// <summary>
		/// Thread has been stopped. Signaling can now take place.
		/// </summary>
		Stopped,
	}
}
