using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks an ECube controller for the stations on its EBus.
    /// </summary>
    internal sealed class ENetECubeEBusGetStatus : ENetECube<MessageLayer3ECubeEBus>
    {

        public ENetECubeEBusGetStatus()
            : base(MessageLayer2ECube.Ebus, MessageLayer3ECubeEBus.GetStatus)
        {
        }
    }
}
