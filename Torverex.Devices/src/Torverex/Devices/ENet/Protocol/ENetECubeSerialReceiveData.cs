using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Data received on a serial port of an ECube controller, with the receiver's error flags of each byte.
    /// </summary>
    internal sealed class ENetECubeSerialReceiveData : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public SerialRxDataFlags[] DataFlags;
        public byte[] Data;

        public ENetECubeSerialReceiveData()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.ReceiveData)
        {
        }
    }
}
