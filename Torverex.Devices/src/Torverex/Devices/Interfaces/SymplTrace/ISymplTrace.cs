/*
 * Declares the commands a SymplTrace controller accepts: light level, relay state, sensor refresh,
 * restart and reset to defaults, plus enums for relay state and sensor data classification.
 */
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
namespace Torverex.Devices.Interfaces.SymplTrace
{
	/// <summary>
	/// Provides methods and properties for SymplTrace remote controller interface.
	/// </summary>
	public interface ISymplTraceController : IFunctionalInterface
	{
		void SetLightValue(double value);
		void SetRelayState(RelayState state);
		void UpdateAllSensorData();
		void RestartDevice();
		void ResetToDefaults();
	}

	/// <summary>
	/// Open is 0 and Closed is 1.
	/// </summary>
	public enum RelayState
	{
		Open,
		Closed
	}

	public enum SensorDataClassification
	{
		Live,
		Storage,
		Info,
	}
}
