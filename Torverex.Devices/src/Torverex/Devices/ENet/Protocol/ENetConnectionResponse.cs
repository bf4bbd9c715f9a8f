using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of a device to the master's challenge: the sender addresses and the 512 byte
    /// challenge response the master checks.
    /// </summary>
    public class ENetConnectionResponse : ENetConnection
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] ChallengeResponse;

        public ENetConnectionResponse()
        {
            MessageLayer2 = MessageLayer2Connection.Response;
        }
    }
}
