using System;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of a Sympl (ECube) controller: the common device info followed by the device
    /// id, the public session id, the hardware type and unique id, the run level, the temperature
    /// and the addressing mode.
    /// </summary>
    public class ENetDeviceInfoECube : ENetDeviceInfo
    {
        /// <summary>
        /// Frame magic of the controller's own datagrams; not part of the message fields.
        /// </summary>
        [NonSerialized]
        public uint Magic;

        public uint DeviceId;
        public uint SessionIdPublic;
        public SymplHardwareType SymplHardwareType;
        public Guid HardwareUniqueId;
        public ECubeRunlevel Runlevel;
        public ENetTemperature Temperature;
        public ENetAddressingMode IsDhcpEnabled;

        public ENetDeviceInfoECube()
        {
            MessageLayer2 = MessageLayer2DeviceInfo.Ecube;
        }

        public override ENetRunlevel GetRunlevel()
        {
            switch (Runlevel)
            {
                case ECubeRunlevel.Bootloader:
                    return ENetRunlevel.Bootloader;
                case ECubeRunlevel.TestMode:
                    return ENetRunlevel.TestMode;
                default:
                    return ENetRunlevel.Application;
            }
        }

        /// <summary>
        /// Pro controllers send the same layer values; their hardware type tells them apart.
        /// </summary>
        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            if (GetType() == typeof(ENetDeviceInfoECube) && ENetDeviceInfoSymplPro.IsProHardware(SymplHardwareType))
            {
                return Decode(typeof(ENetDeviceInfoSymplPro), messageBuffer, validDataSize);
            }

            return this;
        }
    }
}
