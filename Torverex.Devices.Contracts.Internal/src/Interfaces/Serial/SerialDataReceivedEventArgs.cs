using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Serial
{
    /// <summary>
    /// Buffer and flag arrays are stored and returned as passed, not copied, so a handler that
    /// changes them changes what later handlers see.
    /// </summary>
    public sealed class SerialDataReceivedEventArgs : EventArgs
    {
        readonly int port;
        readonly byte[] buffer;
        readonly SerialRxDataFlags[] receiveFlags;

        public SerialDataReceivedEventArgs(int port, byte[] buffer, SerialRxDataFlags[] receiveFlags)
        {
            this.port = port;
            this.buffer = buffer;
            this.receiveFlags = receiveFlags;
        }

        /// <summary>
        /// Gets the port associated with this event.
        /// </summary>
        public int Port { get { return this.port; } }

        /// <summary>
        /// Gets the received serial data.
        /// </summary>
        public byte[] Buffer { get { return this.buffer; } }

        /// <summary>
        /// Gets the receive flags of the payload's fragments.
        /// </summary>
        public SerialRxDataFlags[] ReceiveFlags { get { return this.receiveFlags; } }
    } // class SerialDataReceivedEventArgs
} // namespace Torverex.Devices.Contracts.Internal.Interfaces.Serial
