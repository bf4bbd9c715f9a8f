namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Gives a shared licence back to the instance that shares it.
    /// </summary>
    public class ENetSympholightShareLicenseRelease : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public ENetSympholightShareLicenseRelease()
            : base(MessageLayer2Sympholight.ShareLicenseRelease)
        {
        }
    }
}
