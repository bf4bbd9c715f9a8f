/*
 * Mutable holder for the three parts of an RDM device address, with all-ones constants for the
 * broadcast manufacturer, device and sub-device values.
 */
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmDeviceId : IRdmDeviceId {
        public static readonly ushort ManufacturerBroadcastId = 0xFFFF;
        public static readonly uint DeviceBroadcastId = 0xFFFFFFFF;
        public static readonly ushort SubDeviceBroadcastId = 0xFFFF;

        public ushort ManufacturerId { get; set; }

        public uint DeviceId { get; set; }

        public ushort SubDeviceIndex { get; set; }
    }
}
