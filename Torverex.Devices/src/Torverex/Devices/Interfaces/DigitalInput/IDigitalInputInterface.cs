using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
namespace Torverex.Devices.Interfaces.DigitalInput
{
	/// <summary>
	/// Note: DigitalInputInterface was not presented with configuration section in initial implementation.
	/// To allow future enhancements, put in custom implementation (move custom parsing and code to new object and new namespace).
	/// For future implementations, list the number of input ports here so the configuration will include them.
	/// </summary>
	public interface IDigitalInputInterface : IFunctionalInterface
	{
		/// <summary>
		/// The number of input ports on the device.
		/// </summary>
		int InputCount { get; }

		/// <summary>
		/// Currently set mask of enabled ports
		/// </summary>
		int Bitmask { get; }

	}
}
