/*
 * Keys a device by manufacturer, model and software version; as a plain struct it compares field
 * by field.
 */
namespace Torverex.Devices.Rdm.Logic
{
	internal struct RdmParameterBlacklistEntryKey
	{
		public ushort ManufacturerId;
		public ushort DeviceModelId;
		public uint SoftwareVersionId;
	}
}
