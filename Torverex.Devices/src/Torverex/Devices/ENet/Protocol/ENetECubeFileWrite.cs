using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// A block of a file written to an ECube controller; <see cref="Length"/> bytes of <see cref="Data"/> count.
    /// </summary>
    internal sealed class ENetECubeFileWrite : ENetECube<MessageLayer3ECubeFile>
    {
        public uint TransferSequenceNumber;
        public ushort Length;
        public byte[] Data;

        public ENetECubeFileWrite()
            : base(MessageLayer2ECube.Filetransfer, MessageLayer3ECubeFile.Write)
        {
        }
    }
}
