using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Network variables to be written to stations on the EBus of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeEBusWrite : ENetECube<MessageLayer3ECubeEBus>
    {
        public ENetECubeEBusVariable[] Variables;

        public ENetECubeEBusWrite()
            : base(MessageLayer2ECube.Ebus, MessageLayer3ECubeEBus.Write)
        {
        }
    }
}
