using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The analog values of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeAnalogIoResponse : ENetECube<MessageLayer3ECubeAnalogIo>
    {
        public uint ValueCount;
        public ENetECubeAnalogIoValue[] Values;

        public ENetECubeAnalogIoResponse()
            : base(MessageLayer2ECube.Analogio, MessageLayer3ECubeAnalogIo.Response)
        {
        }
    }
}
