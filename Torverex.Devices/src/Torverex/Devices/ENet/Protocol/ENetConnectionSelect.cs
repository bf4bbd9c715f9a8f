namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sent by a device when its select button is pressed; carries the sender addresses only.
    /// </summary>
    public class ENetConnectionSelect : ENetConnection
    {
        public ENetConnectionSelect()
        {
            MessageLayer2 = MessageLayer2Connection.Select;
        }
    }
}
