namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sets the engine settings of the target instance.
    /// </summary>
    public class ENetSympholightSetConfiguration : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public int EngineFps;

        /// <summary>
        /// 1 for true, 0 for false.
        /// </summary>
        public byte AutoRestoreShow;

        /// <summary>
        /// 1 for true, 0 for false.
        /// </summary>
        public byte AutomaticNodeReplacementMode;

        /// <summary>
        /// Days; zero or less leaves the value unchanged.
        /// </summary>
        public short MaximumLogFileAge;

        /// <summary>
        /// Position of the time zone in the list of time zones both sides share.
        /// </summary>
        public int TimezoneIndex;

        public ENetSympholightSetConfiguration()
            : base(MessageLayer2Sympholight.SetConfiguration)
        {
        }
    }
}
