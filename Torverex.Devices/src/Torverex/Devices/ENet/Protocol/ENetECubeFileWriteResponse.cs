using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of an ECube controller to a written block.
    /// </summary>
    internal sealed class ENetECubeFileWriteResponse : ENetECube<MessageLayer3ECubeFile>
    {
        public uint TransferSequenceNumber;
        public ENetECubeFileMessage Message;

        public ENetECubeFileWriteResponse()
            : base(MessageLayer2ECube.Filetransfer, MessageLayer3ECubeFile.WriteResponse)
        {
        }
    }
}
