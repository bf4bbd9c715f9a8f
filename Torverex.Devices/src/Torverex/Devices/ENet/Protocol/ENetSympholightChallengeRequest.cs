namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance for a new challenge; the commands that follow are signed with
    /// it.
    /// </summary>
    public class ENetSympholightChallengeRequest : ENetSympholight
    {

        public ENetSympholightChallengeRequest()
            : base(MessageLayer2Sympholight.ChallengeRequest)
        {
        }
    }
}
