using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// End of a file transfer to an ECube controller, with the size and the byte sum of the file; the controller answers with the same message and its own sum.
    /// </summary>
    internal sealed class ENetECubeFileEndOfData : ENetECube<MessageLayer3ECubeFile>
    {
        public uint TransferSequenceNumber;
        public uint FileSize;
        public uint Checksum;
        public ENetECubeFileMessage Message;

        public ENetECubeFileEndOfData()
            : base(MessageLayer2ECube.Filetransfer, MessageLayer3ECubeFile.EndOfData)
        {
        }
    }
}
