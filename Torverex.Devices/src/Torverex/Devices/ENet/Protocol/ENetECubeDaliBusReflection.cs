using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// A DALI frame seen on a line of an ECube DALI controller, with the bus state and the controller's time stamp. The frame's bytes stand from index 15 of <see cref="DaliData"/>.
    /// </summary>
    internal sealed class ENetECubeDaliBusReflection : ENetECubeDali
    {
        public byte LineNo;
        public byte BitCount;
        public BusReflectionStatus Status;
        public uint Timestamp;
        public byte[] DaliData;

        public ENetECubeDaliBusReflection()
            : base(MessageLayer3ECubeDali.BusReflection)
        {
        }
    }
}
