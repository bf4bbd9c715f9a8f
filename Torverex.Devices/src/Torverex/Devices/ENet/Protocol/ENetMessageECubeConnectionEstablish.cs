namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Second step of an ECube connection, sent by the master: the heartbeat period within which
    /// the master refreshes the session and the session mode.
    /// </summary>
    public class ENetMessageECubeConnectionEstablish : ENetECubeConnection
    {
        public uint HeartbeatPeriod;
        public ENetSessionMode SessionMode;

        public ENetMessageECubeConnectionEstablish()
            : base(MessageLayer3ECubeConnect.Establish)
        {
        }
    }
}
