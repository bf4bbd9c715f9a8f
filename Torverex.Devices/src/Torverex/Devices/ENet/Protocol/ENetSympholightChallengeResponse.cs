using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Carries the challenge the target instance issued; it is valid for ten seconds.
    /// </summary>
    public class ENetSympholightChallengeResponse : ENetSympholight
    {
        public Guid Challenge;

        public ENetSympholightChallengeResponse()
            : base(MessageLayer2Sympholight.ChallengeResponse)
        {
        }
    }
}
