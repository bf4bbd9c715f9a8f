/*
 * Immutable IDatagram that holds a port, a payload, a packet id and a packet length, all set once
 * in the constructor and returned unchanged by the getters. The length is passed in separately and
 * is not derived from the payload. Data returns the same array reference the caller supplied.
 */
using Torverex.Contracts.Internal.Rdm;

namespace Torverex.Devices.Rdm.DumRdmController
{
    internal sealed class RdmDatagram : IDatagram
    {
        private readonly uint _id;
        private readonly ushort _port;
        private readonly ushort _length;
        private readonly byte[] _data;

        public RdmDatagram(
                ushort port,
                byte[] data,
                uint packetId,
                ushort packetLength)
        {
            _port = port;
            _data = data;
            _id = packetId;
            _length = packetLength;
        }

        public uint PacketId
        {
            get { return _id; }
        }

        public ushort PacketLength
        {
            get
            {
                return _length;
            }
        }

        public ushort Port
        {
            get { return _port; }
        }


        public byte[] Data
        {
            get { return _data; }
        }
    }
}
