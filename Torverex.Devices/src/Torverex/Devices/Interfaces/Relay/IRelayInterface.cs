using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
namespace Torverex.Devices.Interfaces.Relay
{
	/// <summary>
	/// Relay states are packed one bit per relay into a uint, so at most 32 relays can be
	/// addressed; RelayCount tells how many low bits are used.
	/// </summary>
	public interface IRelayInterface : IFunctionalInterface
	{
		/// <summary>
		/// Bits at or above this count have no relay behind them.
		/// </summary>
		int RelayCount { get; }

		/// <summary>
		/// Read relay state from hardware.
		/// </summary>
		/// <returns>Bitmask</returns>
		uint GetHardwareRelayState();

		/// <summary>
		/// Set specified relay(s)
		/// </summary>
		/// <param name="bitmask">Relay bitmask (exactly) specified relay state(s)</param>
		/// <param name="state">Bitmask of relay state, single bit per relay</param>
		void SetHardwareRelays(uint bitmask, uint state);
	}
}
