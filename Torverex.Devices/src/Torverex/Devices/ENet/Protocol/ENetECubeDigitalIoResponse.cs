using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The bits of <see cref="Mask"/> of a digital slot of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeDigitalIoResponse : ENetECube<MessageLayer3ECubeDigitalIo>
    {
        public uint SlotNumber;
        public uint SlotData;
        public uint Mask;

        public ENetECubeDigitalIoResponse()
            : base(MessageLayer2ECube.Digitalio, MessageLayer3ECubeDigitalIo.Response)
        {
        }
    }
}
