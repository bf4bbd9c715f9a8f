using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sets the bits of <see cref="Mask"/> of a digital slot (relays) of an ECube controller to those of <see cref="SlotData"/>.
    /// </summary>
    internal sealed class ENetECubeDigitalIoWrite : ENetECube<MessageLayer3ECubeDigitalIo>
    {
        public uint SlotNumber;
        public uint SlotData;
        public uint Mask;

        public ENetECubeDigitalIoWrite()
            : base(MessageLayer2ECube.Digitalio, MessageLayer3ECubeDigitalIo.Write)
        {
        }
    }
}
