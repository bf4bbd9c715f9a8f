/*
 * Carries one received RDM payload, with its packet ID, response flags and port index, as
 * read-only values for event handlers.
 */
using Torverex.Devices.ENet.Protocol;
using System;

namespace Torverex.Devices.Interfaces.Rdm
{   public sealed class RdmDataReceivedEventArgs : EventArgs
    {
        private readonly byte[] payloadBytes;
        private readonly uint packetId;
        private readonly ENetDmxRdmResponseFlags flags;
        private readonly byte portIdx;

        public RdmDataReceivedEventArgs(byte[] payloadBytes, uint packetId, ENetDmxRdmResponseFlags flags, byte portIdx)
        {
            // The array is stored by reference, not copied, so later changes to it by the sender
            // or a handler show through PayloadBytes.
            this.payloadBytes = payloadBytes;
            this.packetId = packetId;
            this.flags = flags;
            this.portIdx = portIdx;
        }

        public byte[] PayloadBytes
        {
            get { return this.payloadBytes; }
        }

        public uint PacketId
        {
            get { return this.packetId; }
        }

        public ENetDmxRdmResponseFlags Flags
        {
            get { return this.flags; }
        }

        public byte PortIdx
        {
            get { return this.portIdx; }
        }
    }
}
