namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance to reset its settings to the defaults.
    /// </summary>
    public class ENetSympholightResetToDefaultsCommand : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public ENetSympholightResetToDefaultsCommand()
            : base(MessageLayer2Sympholight.ResetToDefaultsCommand)
        {
        }
    }
}
