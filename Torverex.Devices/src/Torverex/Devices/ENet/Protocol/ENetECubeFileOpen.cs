using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Opens a file on an ECube controller for the transfer <see cref="Command"/> names.
    /// </summary>
    internal sealed class ENetECubeFileOpen : ENetECube<MessageLayer3ECubeFile>
    {
        public uint TransferSequenceNumber;
        public ENetECubeFileCommand Command;
        public uint FileSize;
        public string FileName;

        public ENetECubeFileOpen()
            : base(MessageLayer2ECube.Filetransfer, MessageLayer3ECubeFile.Open)
        {
        }
    }
}
