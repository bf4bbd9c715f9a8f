using System;
using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info as every ENet v2 device broadcasts it: name, type, group and routing mode of the
    /// sender, its addresses, the master it is connected to, the password types and the hardware,
    /// software and protocol versions. Legacy devices send this part alone; newer families add
    /// their own fields behind it.
    /// </summary>
    public class ENetDeviceInfo : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Deviceinfo;
        public MessageLayer2DeviceInfo MessageLayer2 = MessageLayer2DeviceInfo.None;

        public string DeviceName;
        public ENetDeviceType DeviceTypeSender;
        public ENetDeviceGroup DeviceGroupSender;
        public ENetRoutingMode RoutingModeSender;
        public IpAddress AddressIpSender;
        public IpAddress IpSubNetMaskSender;
        public MacAddress AddressMacSender;
        public IpAddress AddressIpConnectedTo;
        public MacAddress AddressMacConnectedTo;
        public ENetDeviceType DeviceTypeConnectedTo;
        public ushort DeviceGroupId;
        public ENetPasswordType PasswordTypeAdmin;
        public ENetPasswordType PasswordTypeUser;
        public VersionNo VersionHardware;
        public VersionNo VersionSoftware;
        public VersionNo ENetVersionNo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved;

        /// <summary>
        /// UDP port to which answers to this device go: the listening port of the message header.
        /// </summary>
        public ushort AnswerToSocketPort
        {
            get { return ListeningPort; }
            set { Prepare(value, SessionNo, PartNo, PartCount); }
        }

        /// <summary>
        /// Run level the device reports. Devices that report none run their application.
        /// </summary>
        public virtual ENetRunlevel GetRunlevel()
        {
            return ENetRunlevel.Application;
        }
    }
}
