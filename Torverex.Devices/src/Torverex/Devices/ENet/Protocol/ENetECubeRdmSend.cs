using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// An RDM request sent out on a DMX port of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeRdmSend : ENetECube<MessageLayer3ECubeDmx>
    {
        public uint PacketId;
        public ushort OutputPort;
        public ushort PacketLength;
        public byte[] RdmData;

        public ENetECubeRdmSend()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.RdmSend)
        {
        }
    }
}
