using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of the local device to a password challenge: the sender addresses, the 512 byte
    /// challenge response and the kind of password it answers.
    /// </summary>
    public class ENetMessageConnectionLocalDeviceChallenge : ENetConnection
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] ChallengeResponse;

        public ENetChallengeType PasswordType;

        public ENetMessageConnectionLocalDeviceChallenge()
        {
            MessageLayer2 = MessageLayer2Connection.Challenge;
        }
    }
}
