using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Turns DMX input on a port of an ECube controller on or off.
    /// </summary>
    internal sealed class ENetECubeDmxListen : ENetECube<MessageLayer3ECubeDmx>
    {
        public ushort Port;
        public bool Enable;

        public ENetECubeDmxListen()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.Listen)
        {
        }
    }
}
