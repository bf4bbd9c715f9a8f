using Torverex.Contracts.Rdm;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    /// The broadcast and root-device constants are not applied to the properties. A new instance
    /// starts with all three ids at zero.
    /// </summary>
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        /// <summary>
        /// All bits are set for each broadcast field width: 0xffff for the 16-bit manufacturer id,
        /// and 0xffffffff for the 32-bit device id. The root device is sub-device index zero.
        /// </summary>
        public static readonly ushort ManufacturerIdBroadcastValue = 0xffff;

        public static readonly uint DeviceIdBroadcastValue = 0xffffffff;

        public static readonly ushort SubDeviceIndexRootDeviceValue = 0x0000;

        #region IRdmDeviceId メンバ

        public ushort ManufacturerId { get; set; }

        public uint DeviceId { get; set; }

        public ushort SubDeviceIndex { get; set; }

        #endregion
    }
}
