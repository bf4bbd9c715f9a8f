using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// An RDM response received on a DMX port of an ECube controller, answering the request of <see cref="PacketId"/>.
    /// </summary>
    internal sealed class ENetECubeRdmResponse : ENetECube<MessageLayer3ECubeDmx>
    {
        public uint PacketId;
        public ushort OutputPort;
        public ushort PacketLength;
        public byte[] RdmData;

        public ENetECubeRdmResponse()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.RdmResponse)
        {
        }
    }
}
