namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Ends the local device's connection; carries the sender addresses only.
    /// </summary>
    public class ENetMessageConnectionLocalDeviceDisconnect : ENetConnection
    {
        public ENetMessageConnectionLocalDeviceDisconnect()
        {
            MessageLayer2 = MessageLayer2Connection.Disconnect;
        }
    }
}
