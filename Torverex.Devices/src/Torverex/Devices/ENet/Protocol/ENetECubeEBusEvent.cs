using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// A network variable that a station on the EBus of an ECube controller sent.
    /// </summary>
    internal sealed class ENetECubeEBusEvent : ENetECube<MessageLayer3ECubeEBus>
    {
        public byte Timeslot;
        public EBusPnv Pnv;
        public byte Data1;
        public byte Data2;
        public byte Data3;
        public byte Data4;

        public ENetECubeEBusEvent()
            : base(MessageLayer2ECube.Ebus, MessageLayer3ECubeEBus.Event)
        {
        }
    }
}
