using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Makes an ECube controller show itself: its hardware unique id and the duration.
    /// </summary>
    public class ENetConnectionDeviceShow : ENetECubeConnection
    {
        public Guid HardwareUniqueId;
        public uint Duration;

        public ENetConnectionDeviceShow()
            : base(MessageLayer3ECubeConnect.Show)
        {
        }
    }
}
