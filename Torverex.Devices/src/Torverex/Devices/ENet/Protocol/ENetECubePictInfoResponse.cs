using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// State and hash of the offline image (DMX snapshot) <see cref="Index"/> of a port that an ECube controller holds.
    /// </summary>
    internal sealed class ENetECubePictInfoResponse : ENetECube<MessageLayer3ECubeDmx>
    {
        public ushort Port;
        public byte Index;
        public ENetECubePictInfoResponseState State;
        public uint Hash;

        public ENetECubePictInfoResponse()
            : base(MessageLayer2ECube.Dmx, MessageLayer3ECubeDmx.PictInfoResponse)
        {
        }
    }
}
