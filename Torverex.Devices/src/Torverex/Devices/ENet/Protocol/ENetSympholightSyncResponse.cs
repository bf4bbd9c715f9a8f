namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answers a clock request with the engine clock; request timestamp and transaction number
    /// are those of the request.
    /// </summary>
    public class ENetSympholightSyncResponse : ENetSympholight
    {
        public uint TransactionNumber;
        public long Clock;
        public long EngineStartTime;
        public long RequestTimestamp;
        public int MasterClockDistance;

        public ENetSympholightSyncResponse()
            : base(MessageLayer2Sympholight.SyncResponse)
        {
        }
    }
}
