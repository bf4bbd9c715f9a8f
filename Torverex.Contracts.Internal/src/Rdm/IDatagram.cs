namespace Torverex.Contracts.Internal.Rdm
{
    /// <summary>
    /// One block of data received from an interface port (an RDM reply, a discovery reply or an
    /// empty block for "nothing received").
    /// </summary>
    public interface IDatagram
    {
        /// <summary>
        /// The id of the request packet the data answers.
        /// </summary>
        uint PacketId { get; }

        /// <summary>
        /// Number of valid bytes in <see cref="Data"/>.
        /// </summary>
        ushort PacketLength { get; }

        /// <summary>
        /// Index of the port the data came in on.
        /// </summary>
        ushort Port { get; }

        /// <summary>
        /// The received bytes.
        /// </summary>
        byte[] Data { get; }
    }
}
