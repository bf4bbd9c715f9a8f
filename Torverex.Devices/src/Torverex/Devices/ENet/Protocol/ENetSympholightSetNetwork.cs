namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sets the network settings of both ports of the target instance.
    /// </summary>
    public class ENetSympholightSetNetwork : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public Torverex.Contracts.Internal.NetworkPortConfiguration NetworkPort1Configuration;
        public IpAddress NetworkPort1IpAddress;
        public IpAddress NetworkPort1SubnetMask;
        public IpAddress NetworkPort1Gateway;
        public Torverex.Contracts.Internal.NetworkPortConfiguration NetworkPort2Configuration;
        public IpAddress NetworkPort2IpAddress;
        public IpAddress NetworkPort2SubnetMask;
        public IpAddress NetworkPort2Gateway;

        public ENetSympholightSetNetwork()
            : base(MessageLayer2Sympholight.SetNetwork)
        {
        }
    }
}
