namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance to share its licence, signed over the licence level asked for.
    /// The longer variant with credits shares its layer values.
    /// </summary>
    public class ENetSympholightShareLicenseRequest : ENetSympholight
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

        public ENetSympholightShareLicenseRequest()
            : base(MessageLayer2Sympholight.ShareLicenseRequest)
        {
        }

        /// <summary>
        /// A datagram longer than this message holds the variant with credits.
        /// </summary>
        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            if (GetType() == typeof(ENetSympholightShareLicenseRequest) && HoldsLongerVariant(messageBuffer, validDataSize))
            {
                return Decode(typeof(ENetSympholightShareLicenseRequestWithCredits), messageBuffer, validDataSize);
            }

            return this;
        }
    }
}
