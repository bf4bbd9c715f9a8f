using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Discovery broadcast: the sender's device info followed by the filter that selects which
    /// devices answer (group, type, network area) and the time within which they answer.
    /// </summary>
    public class ENetDeviceInfoWhoIsThere : ENetDeviceInfo
    {
        public uint DeviceGroup;
        public ENetDeviceType DeviceType;
        public ENetNetworkArea NetworkArea;
        public ushort ResponseDelayTime;

        public ENetDeviceInfoWhoIsThere()
        {
            MessageLayer2 = MessageLayer2DeviceInfo.WhoIsThere;
        }
    }
}
