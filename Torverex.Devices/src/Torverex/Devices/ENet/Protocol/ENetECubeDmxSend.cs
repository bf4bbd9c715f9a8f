using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// DMX or Epix output of an ECube controller: one or two packets (<see cref="PacketCount"/>),
    /// each a packet header and its payload, the start bytes followed by the slots. The sender sets
    /// a packet's data buffer, start byte, number of start bytes and offset into the buffer; the
    /// payload sent is made of those and the header's PacketLength.
    /// </summary>
    internal sealed class ENetECubeDmxSend : ENetECube<MessageLayer3ECubeDmx>
    {
        public byte PacketCount;
        public ENetECubeDmxDataPacket PacketHeader1;
        public byte[] Payload1;
        public ENetECubeDmxDataPacket PacketHeader2;
        public byte[] Payload2;

        [NonSerialized]
        private byte[] _packetData1;
        [NonSerialized]
        private byte _startByte1;
        [NonSerialized]
        private int _startByteLength1;
        [NonSerialized]
        private int _sourceOffset1;
        [NonSerialized]
        private byte[] _packetData2;
        [NonSerialized]
        private byte _startByte2;
        [NonSerialized]
        private int _startByteLength2;
        [NonSerialized]
        private int _sourceOffset2;

        public ENetECubeDmxSend()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.Send)
        {
        }

        public byte[] PacketData1
        {
            get => _packetData1;
            set { _packetData1 = value; Payload1 = BuildPayload(PacketHeader1, value, _startByte1, _startByteLength1, _sourceOffset1); }
        }

        public byte StartByte1
        {
            get => _startByte1;
            set { _startByte1 = value; Payload1 = BuildPayload(PacketHeader1, _packetData1, value, _startByteLength1, _sourceOffset1); }
        }

        public int StartByteLength1
        {
            get => _startByteLength1;
            set { _startByteLength1 = value; Payload1 = BuildPayload(PacketHeader1, _packetData1, _startByte1, value, _sourceOffset1); }
        }

        public int SourceOffset1
        {
            get => _sourceOffset1;
            set { _sourceOffset1 = value; Payload1 = BuildPayload(PacketHeader1, _packetData1, _startByte1, _startByteLength1, value); }
        }

        public byte[] PacketData2
        {
            get => _packetData2;
            set { _packetData2 = value; Payload2 = BuildPayload(PacketHeader2, value, _startByte2, _startByteLength2, _sourceOffset2); }
        }

        public byte StartByte2
        {
            get => _startByte2;
            set { _startByte2 = value; Payload2 = BuildPayload(PacketHeader2, _packetData2, value, _startByteLength2, _sourceOffset2); }
        }

        public int StartByteLength2
        {
            get => _startByteLength2;
            set { _startByteLength2 = value; Payload2 = BuildPayload(PacketHeader2, _packetData2, _startByte2, value, _sourceOffset2); }
        }

        public int SourceOffset2
        {
            get => _sourceOffset2;
            set { _sourceOffset2 = value; Payload2 = BuildPayload(PacketHeader2, _packetData2, _startByte2, _startByteLength2, value); }
        }

        /// <summary>
        /// PacketLength octets: the start byte (a second start byte of an Epix packet stays 0),
        /// then the slots from data[sourceOffset]; slots beyond the buffer are sent as 0.
        /// </summary>
        private static byte[] BuildPayload(ENetECubeDmxDataPacket header, byte[] data, byte startByte, int startByteLength, int sourceOffset)
        {
            var payload = new byte[header.PacketLength];
            if (startByteLength > 0 && payload.Length > 0)
                payload[0] = startByte;

            if (data != null)
            {
                for (int i = startByteLength, source = sourceOffset; i < payload.Length; ++i, ++source)
                {
                    if (source >= 0 && source < data.Length)
                        payload[i] = data[source];
                }
            }

            return payload;
        }
    }
}
