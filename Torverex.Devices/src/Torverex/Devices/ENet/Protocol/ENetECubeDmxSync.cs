using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Frame sync of the ECube DMX outputs: the controllers put out the frame the packets of <see cref="FrameId"/> carried and expect <see cref="NextFrameId"/> next.
    /// </summary>
    internal sealed class ENetECubeDmxSync : ENetECube<MessageLayer3ECubeDmx>
    {
        public uint FrameId;
        public uint NextFrameId;

        public ENetECubeDmxSync()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.Sync)
        {
        }
    }
}
