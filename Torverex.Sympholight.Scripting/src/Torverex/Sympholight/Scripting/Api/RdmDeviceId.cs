using Torverex.License.Contracts.Internal;
using Torverex.Contracts.Rdm;

namespace Torverex.Sympholight.Scripting.Api {
    internal sealed class RdmDeviceId : IRdmDeviceId {

		/// <summary>
		/// Gets an <see cref="ushort"/> value that indicates a broadcast to any manufacturer.
		/// </summary>
		public static readonly ushort ManufacturerBroadcastId = 0xffff;

		/// <summary>
		/// Gets an <see cref="uint"/> value that indicates a broadcast to any device.
		/// </summary>
		public static readonly uint DeviceBroadcastId = 0xffffffff;

		/// <summary>
		/// Gets an <see cref="ushort"/> value that indicates a broadcast to any sub-device.
		/// </summary>
		public static readonly ushort SubDeviceBroadcastId = 0xffff;

		#region IRdmDeviceId Members

		/// <summary>
		/// All three properties start at 0, not at the broadcast values above. To address every
		/// manufacturer, device or sub-device, set the broadcast values explicitly.
		/// </summary>
		public ushort ManufacturerId { get; set; }

		public uint DeviceId { get; set; }

		public ushort SubDeviceIndex { get; set; }

		#endregion
	}
}
