namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Ends an ECube session; carries the sender addresses only.
    /// </summary>
    public class ENetMessageECubeConnectionDisconnect : ENetECubeConnection
    {
        public ENetMessageECubeConnectionDisconnect()
            : base(MessageLayer3ECubeConnect.Disconnect)
        {
        }
    }
}
