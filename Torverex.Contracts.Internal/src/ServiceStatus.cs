using System.Diagnostics.CodeAnalysis;

namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// Service status codes as returned by the service control manager
	/// </summary>
	[SuppressMessage( "ReSharper", "UnusedMember.Global" )]
	public enum ServiceStatus
	{
		/// <summary>
		/// Unknown status
		/// </summary>
		None = 0,

		/// <summary>
		/// Service is not installed
		/// </summary>
		NotInstalled,

		/// <summary>
		/// Service is running
		/// </summary>
		Running,

		/// <summary>
		/// Service is paused
		/// </summary>
		Paused,

		/// <summary>
		/// Service is stopped
		/// </summary>
		Stopped,

		/// <summary>
		/// Service is stopping
		/// </summary>
		Stopping,

		/// <summary>
		/// Service is starting
		/// </summary>
		StartPending,

		/// <summary>
		/// Service failed
		/// </summary>
		Error,

		// Other names under which callers report the same states.
		Initializing = StartPending,
		StopPending = Stopping
	}
}
