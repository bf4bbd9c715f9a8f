namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Keeps an ECube session alive; carries the sender addresses only.
    /// </summary>
    public class ENetConnectionRequestSubscribeRefresh : ENetECubeConnection
    {
        public ENetConnectionRequestSubscribeRefresh()
            : base(MessageLayer3ECubeConnect.Refresh)
        {
        }
    }
}
