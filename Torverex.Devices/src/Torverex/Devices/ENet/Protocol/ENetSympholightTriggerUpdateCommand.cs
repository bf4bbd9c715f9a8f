namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance to look for an update and install it.
    /// </summary>
    public class ENetSympholightTriggerUpdateCommand : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        public ENetSympholightTriggerUpdateCommand()
            : base(MessageLayer2Sympholight.TriggerUpdateCommand)
        {
        }
    }
}
