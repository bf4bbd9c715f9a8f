using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks an ECube controller for the bits of <see cref="Mask"/> of a digital slot.
    /// </summary>
    internal sealed class ENetECubeDigitalIoRead : ENetECube<MessageLayer3ECubeDigitalIo>
    {
        public uint SlotNumber;
        public uint Mask;

        public ENetECubeDigitalIoRead()
            : base(MessageLayer2ECube.Digitalio, MessageLayer3ECubeDigitalIo.Read)
        {
        }
    }
}
