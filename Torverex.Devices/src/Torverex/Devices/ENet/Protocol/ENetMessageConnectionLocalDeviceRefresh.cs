namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Keeps the local device's connection alive; carries the sender addresses only.
    /// </summary>
    public class ENetMessageConnectionLocalDeviceRefresh : ENetConnection
    {
        public ENetMessageConnectionLocalDeviceRefresh()
        {
            MessageLayer2 = MessageLayer2Connection.Refresh;
        }
    }
}
