using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks an ECube controller about the offline image (DMX snapshot) <see cref="Index"/> of a port.
    /// </summary>
    internal sealed class ENetECubePictInfoRequest : ENetECube<MessageLayer3ECubeDmx>
    {
        public ushort Port;
        public byte Index;

        public ENetECubePictInfoRequest()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.PictInfoRequest)
        {
        }
    }
}
