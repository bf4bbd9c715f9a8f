using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of an ECube controller to opening a file.
    /// </summary>
    internal sealed class ENetECubeFileOpenResponse : ENetECube<MessageLayer3ECubeFile>
    {
        public uint TransferSequenceNumber;
        public ENetECubeFileMessage Message;

        public ENetECubeFileOpenResponse()
            : base(MessageLayer2ECube.Filetransfer, MessageLayer3ECubeFile.OpenResponse)
        {
        }
    }
}
