namespace Torverex.Devices.Contracts.Internal.Interfaces.Relay;

/// <summary>
/// Interface providing hardware relay api functionality.
/// </summary>
public interface IRelayInterface : IFunctionalInterface
{
    /// <summary>
    /// Gets the number of relays of the device
    /// </summary>
    int RelayCount { get; }

    /// <summary>
    /// Reads the hardware relays states.
    /// </summary>
    /// <returns>A 32 bit value where e.g. bit 0 represents relay 0, bit 1 relay 1, and so on. Of the value
    /// only the first <see cref="RelayCount"/> values are valid.</returns>
    uint GetHardwareRelayState();

    /// <summary>
    /// Sets the hardware relay state.
    /// </summary>
    /// <param name="bitmask">The bitmask is 32 bits, where bit 0 corresponds to relay 0, bit 1 corresponds 
    /// to relay 1, and so on. Only those bits are changed that are set in the bitmask.</param>
    /// <param name="state">The next 32 bits indicate the state of the relays where 1 means the relay shall
    /// be closed and 0 means the relay shall be opened.</param>
    void SetHardwareRelays(uint bitmask, uint state);
}
