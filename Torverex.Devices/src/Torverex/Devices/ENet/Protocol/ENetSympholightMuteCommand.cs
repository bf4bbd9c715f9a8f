namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Mutes the light output of the target instance or lifts the mute.
    /// </summary>
    public class ENetSympholightMuteCommand : ENetSympholight
    {
        /// <summary>
        /// Access token: SHA-256 over the challenge, both instance ids and the password hash, in
        /// four parts.
        /// </summary>
        public long AccessToken1;
        public long AccessToken2;
        public long AccessToken3;
        public long AccessToken4;

        /// <summary>
        /// Non-zero mutes, zero lifts the mute.
        /// </summary>
        public byte DoMute;

        public ENetSympholightMuteCommand()
            : base(MessageLayer2Sympholight.MuteCommand)
        {
        }
    }
}
