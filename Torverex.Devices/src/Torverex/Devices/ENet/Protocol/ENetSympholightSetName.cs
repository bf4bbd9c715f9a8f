namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sets the name of the target instance.
    /// </summary>
    public class ENetSympholightSetName : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public string DeviceName;

        public ENetSympholightSetName()
            : base(MessageLayer2Sympholight.SetName)
        {
        }
    }
}
