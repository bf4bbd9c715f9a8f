using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// A DALI frame sent out on a line of an ECube DALI controller: up to three bytes, last byte first, <see cref="BitCount"/> bits long.
    /// </summary>
    internal sealed class ENetECubeDaliCommand : ENetECubeDali
    {
        public byte LineNo;
        public CommandPriority Priority;
        public ushort SendTimeout;
        public byte BitCount;
        public bool SendTwice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Data;

        public ENetECubeDaliCommand()
            : base(MessageLayer3ECubeDali.Command)
        {
        }
    }
}
