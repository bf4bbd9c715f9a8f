using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sent by an ECube controller when its select button is pressed: the sender addresses and
    /// the controller's hardware unique id.
    /// </summary>
    public class ENetECubeConnectionSelect : ENetECubeConnection
    {
        public Guid HardwareUniqueId;

        public ENetECubeConnectionSelect()
            : base(MessageLayer3ECubeConnect.Select)
        {
        }
    }
}
