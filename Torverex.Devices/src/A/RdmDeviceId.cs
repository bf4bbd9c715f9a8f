using Torverex.Contracts.Rdm;

namespace A
{
    /// <summary>
    /// Properties default to 0. Callers must set the broadcast values explicitly to address every
    /// device.
    /// </summary>
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        /// <summary>
        /// As described in E1.20, Broadcast Manufacturer ID is 0xffff
        /// </summary>
        public static readonly ushort BroadcastManufacturerId = 0xffff;

        /// <summary>
        /// As described in E1.20, the Broadcast Device ID is 0xffffffff
        /// </summary>
        public static readonly uint BroadcastDeviceId = 0xffffffff;
        /// <summary>
        /// As described in E1.20, the Broadcast Sub-Device ID is 0xffff
        /// </summary>
        public static readonly ushort BroadcastSubDeviceId = 0xffff;

        /// <summary>
        /// Gets or sets the manufacturer id of the device
        /// </summary>
        public ushort ManufacturerId { get; set; }

        /// <summary>
        /// Gets or sets the device id of the device
        /// </summary>
        public uint DeviceId { get; set; }
        
        /// <summary>
        /// Gets or sets the sub device id of the device
        /// </summary>
        public ushort SubDeviceIndex { get; set; }
    }
}
