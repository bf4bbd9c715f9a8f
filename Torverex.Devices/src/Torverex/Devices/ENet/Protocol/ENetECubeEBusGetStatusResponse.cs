using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The stations on the EBus of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeEBusGetStatusResponse : ENetECube<MessageLayer3ECubeEBus>
    {
        public ENetECubeEBusDeviceStatus[] DeviceList;

        public ENetECubeEBusGetStatusResponse()
            : base(MessageLayer2ECube.Ebus, MessageLayer3ECubeEBus.GetStatusResponse)
        {
        }
    }
}
