using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// DMX input of a port of an ECube controller: the received slots, start code first.
    /// </summary>
    internal sealed class ENetECubeDmxReceiveData : ENetECube<MessageLayer3ECubeDmx>
    {
        public ushort Port;
        public byte[] Data;

        public ENetECubeDmxReceiveData()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.Receive)
        {
        }
    }
}
