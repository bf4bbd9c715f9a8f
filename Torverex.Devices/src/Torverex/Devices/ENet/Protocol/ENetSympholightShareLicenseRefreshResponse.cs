namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answers a licence refresh: the result and the licence level shared, signed over that
    /// level. The longer variant with credits shares its layer values.
    /// </summary>
    public class ENetSympholightShareLicenseRefreshResponse : ENetSympholight
    {
        public ENetSympholightCommandResult Result;

        /// <summary>
        /// Licence level as the int value of LicenseLevel.
        /// </summary>
        public int LicenseLevel;

        /// <summary>
        /// SHA-256 over the challenge, both instance ids, the password hash and the licence level,
        /// in four parts.
        /// </summary>
        public long HashValue1;
        public long HashValue2;
        public long HashValue3;
        public long HashValue4;

        public ENetSympholightShareLicenseRefreshResponse()
            : base(MessageLayer2Sympholight.ShareLicenseRefreshResponse)
        {
        }

        /// <summary>
        /// A datagram longer than this message holds the variant with credits.
        /// </summary>
        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            if (GetType() == typeof(ENetSympholightShareLicenseRefreshResponse) && HoldsLongerVariant(messageBuffer, validDataSize))
            {
                return Decode(typeof(ENetSympholightShareLicenseRefreshResponseWithCredits), messageBuffer, validDataSize);
            }

            return this;
        }
    }
}
