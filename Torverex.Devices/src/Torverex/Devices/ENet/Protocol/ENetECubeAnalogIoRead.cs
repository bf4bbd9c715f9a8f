using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks an ECube controller for the analog values of a slot.
    /// </summary>
    internal sealed class ENetECubeAnalogIoRead : ENetECube<MessageLayer3ECubeAnalogIo>
    {
        public uint SlotNumber;

        public ENetECubeAnalogIoRead()
            : base(MessageLayer2ECube.Analogio, MessageLayer3ECubeAnalogIo.Read)
        {
        }
    }
}
