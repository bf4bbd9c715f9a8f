using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Changes of digital slots of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeDigitalIoEvent : ENetECube<MessageLayer3ECubeDigitalIo>
    {
        public uint EventCount;
        public ENetECubeDigitalIoEventEntry[] Events;

        public ENetECubeDigitalIoEvent()
            : base(MessageLayer2ECube.Digitalio, MessageLayer3ECubeDigitalIo.Event)
        {
        }
    }
}
