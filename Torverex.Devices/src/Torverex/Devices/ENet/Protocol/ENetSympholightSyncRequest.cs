namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Asks the target instance for its clock; the transaction number pairs request and
    /// response.
    /// </summary>
    public class ENetSympholightSyncRequest : ENetSympholight
    {
        public uint TransactionNumber;

        /// <summary>
        /// Clock of the requester when it sent the request.
        /// </summary>
        public long RequestTimestamp;

        public ENetSympholightSyncRequest()
            : base(MessageLayer2Sympholight.SyncRequest)
        {
        }
    }
}
