using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Configures DMX input on a port of an ECube controller: the number of slots received (start code included) and the refresh interval.
    /// </summary>
    internal sealed class ENetECubeDmxListenerCfg : ENetECube<MessageLayer3ECubeDmx>
    {
        public ushort Port;
        public uint ReceiveLength;
        public uint RefreshInterval;

        public ENetECubeDmxListenerCfg()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.ListenerConfig)
        {
        }
    }
}
