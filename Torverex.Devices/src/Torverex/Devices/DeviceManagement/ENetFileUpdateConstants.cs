namespace Torverex.Devices.DeviceManagement
{
	/// <summary>
	/// File names used when files are uploaded to an ENet controller.
	/// </summary>
	public static class ENetFileUpdateConstants
	{
		/// <summary>
		/// Target file name under which firmware is uploaded in bootloader mode.
		/// </summary>
		// The real name is not known from the code; this plain name is made from the member name.
		public const string RecoveryFirmwareFileName = "RecoveryFirmwareFileName";
	}
}
