namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Subscribes the master to an ECube controller's notifications: the notification mask
    /// (0 turns them off).
    /// </summary>
    public class ENetConnectionRequestSubscribe : ENetECubeConnection
    {
        public uint Notifications;

        public ENetConnectionRequestSubscribe()
            : base(MessageLayer3ECubeConnect.Subscribe)
        {
        }
    }
}
