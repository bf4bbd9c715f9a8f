using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Connect request of the local device: the sender addresses and the local device type.
    /// </summary>
    public class ENetMessageConnectionLocalDevice : ENetConnection
    {
        public ENetDeviceType DeviceType;

        public ENetMessageConnectionLocalDevice()
        {
            MessageLayer2 = MessageLayer2Connection.Connect;
        }
    }
}
