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
        readonly int portAND;
        readonly byte[] dataAND;
        readonly SerialRxDataFlags[] receiveFlagsAND;

        public SerialDataReceivedEventArgs(int port, byte[] buffer, SerialRxDataFlags[] receiveFlags)
        {
            this.portAND = port;
            this.dataAND = buffer;
            this.receiveFlagsAND = receiveFlags;
        }

        /// <summary>
        /// Gets the port associated with this event.
        /// </summary>
        public int Port { get { return this.portAND; } }

        /// <summary>
        /// Gets the received serial data.
        /// </summary>
        public byte[] Buffer { get { return this.dataAND; } }

        /// <summary>
        /// Gets the receive flags of the payload's fragments.
        /// </summary>
        public SerialRxDataFlags[] ReceiveFlags { get { return this.receiveFlagsAND; } }
    } // class SerialDataReceivedEventArgs
} // namespace Torverex.Devices.Contracts.Internal.Interfaces.Serial
