using Torverex.Contracts.Internal.Data;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Serial;

/// <summary>
/// Defines how an <see cref="IFunctionalInterface"/> presents a serial interface.
/// </summary>
public interface ISerialInterface : IFunctionalInterface
{
    /// <summary>
    /// Occurs if data was received on a serial port.
    /// </summary>
    event EventHandler<SerialDataReceivedEventArgs> DataReceived;

    /// <summary>
    /// Sends serial byte data.
    /// </summary>
    /// <param name="port">Zero-based serial port number (0 for first port).</param>
    /// <param name="buffer">Data to be sent.</param>
    /// <param name="receiveTimeoutMs">Sets the rx timedout evaluation if if the receipt of data takes longer than the message gap time (milliseconds).</param>
    /// <param name="receiveWatermark">The number of bytes to be received before firing the SerialEventReceived event. 0 (the default) disables this feature.</param>
    /// <param name="maxQueueItems">The maximum amount of bytes that are allowed be transmitted at the same time.</param>
    bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0, uint receiveWatermark = 0, uint maxQueueItems = 100);

    /// <summary>
    /// Sends a string.
    /// </summary>
    /// <param name="port">Zero-based serial port number (0 for first port).</param>
    /// <param name="stringToSend">Data to be sent.</param>
    /// <param name="encoding">the string encoding</param>
    bool SendString(int port, string stringToSend, StringEncoding encoding);
}
