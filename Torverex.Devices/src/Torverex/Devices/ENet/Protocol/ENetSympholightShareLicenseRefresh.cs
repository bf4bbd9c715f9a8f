namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance to share its licence for another period, signed over the
    /// licence level asked for. The longer variant with credits shares its layer values.
    /// </summary>
    public class ENetSympholightShareLicenseRefresh : ENetSympholight
    {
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

        public ENetSympholightShareLicenseRefresh()
            : base(MessageLayer2Sympholight.ShareLicenseRefresh)
        {
        }

        /// <summary>
        /// A datagram longer than this message holds the variant with credits.
        /// </summary>
        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            if (GetType() == typeof(ENetSympholightShareLicenseRefresh) && HoldsLongerVariant(messageBuffer, validDataSize))
            {
                return Decode(typeof(ENetSympholightShareLicenseRefreshWithCredits), messageBuffer, validDataSize);
            }

            return this;
        }
    }
}
