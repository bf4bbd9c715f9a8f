namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

/// <summary>
/// Defines the states of the SymplTrace relay.
/// </summary>
public enum RelayState
{
    /// <summary>
    /// The relay is open.
    /// </summary>
    Open = 0,

    /// <summary>
    /// The relay is closed.
    /// </summary>
    Closed = 1
}
