namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// Platform independent querying for platform-specific information.
	/// </summary>
	public interface IPlatformInformation
	{
		/// <summary>
		/// Gets the current platform's hardware kind.
		/// </summary>
		SympholightHardwareBase HardwareBase { get; }

		/// <summary>
		/// Gets the global log directory path.
		/// </summary>
		string LogDirectory { get; }

		/// <summary>
		/// Gets the path to the application's global configuration file
		/// </summary>
		/// <remarks>This value may be empty if e.g. SYMPHOLIGHT Designer is run</remarks>
		string ConfigurationPath { get; }
	}
}
