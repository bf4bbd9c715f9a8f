using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus;

/// <summary>
/// Interface for eBus PNV data. The properties initialized by this interface are not transformed to
/// eBus protocol and hence are not transferable via eBus interfaces.
/// </summary>
public interface IEBusPnvData
{
    /// <summary>
    /// Gets value that defines which timeslot on the bus the pnv should be sent.
    /// </summary>
    byte Timeslot { get; }

    /// <summary>
    /// Gets value that defines the <see cref="EBusPnv"/> value.
    /// </summary>
    EBusPnv NetworkVariable { get; }

    /// <summary>
    /// Gets value that defines the 32-bit big endian value to be transmitted via Data1, Data2, Data3 and Data4.
    /// </summary>
    uint Data { get; }

    /// <summary>
    /// Gets value that defines the 8-bit value for the first Data part.
    /// </summary>
    byte Data1 { get; }

    /// <summary>
    /// Gets value that defines the 8-bit value for the second Data part.
    /// </summary>
    byte Data2 { get; }

    /// <summary>
    /// Gets value that defines the 8-bit value for the third Data part.
    /// </summary>
    byte Data3 { get; }

    /// <summary>
    /// Gets value that defines the 8-bit value for the fourth Data part.
    /// </summary>
    byte Data4 { get; }
}
