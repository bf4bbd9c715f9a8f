using System;

namespace Torverex.Devices.Rdm.Structs.EventArguments
{
    /// <summary>
    /// Event Arguments class for the event when a message is received.
    /// </summary>
    internal sealed class RdmMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the Mesages' packet ID.
        /// </summary>
                public uint PacketId;

        /// <summary>
        /// Gets or sets the Message's packet length.
        /// </summary>
        public ushort PacketLength;

        /// <summary>
        /// Gets or sets the Message's output port ID.
        /// </summary>
        public ushort OutputPort;
        
        /// <summary>
        /// Gets or sets the Messages' payload bytes.
        /// </summary>
        public byte[] RdmData;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmMessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="packetId">The Mesages' packet ID.</param>
        /// <param name="packetLength">The Message's packet length.</param>
        /// <param name="outputPort">The Message's output port ID.</param>
        /// <param name="payloadBytes">The Messages' payload bytes.</param>
        internal RdmMessageReceivedEventArgs(uint packetId, ushort packetLength, ushort outputPort, byte[] payloadBytes)
        {
            PacketId = packetId;
            // The length is stored as given. It is not derived from or checked against
            // payloadBytes.Length, so the two can disagree.
            PacketLength = packetLength;
            OutputPort = outputPort;
            // The array is kept by reference, not copied, so handlers share the caller's buffer.
            // Null is accepted, and these public fields stay writable by any handler.
            RdmData = payloadBytes;
        }
    }
}
