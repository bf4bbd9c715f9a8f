namespace Torverex.Devices.Internal
{
	/// <summary>
	/// Fixed texts used when generating unique names.
	/// </summary>
	internal static class InternalTexts
	{
		public const string Slash = "/";
		public const string Underscore = "_";
		public const string NoDeviceFoundWithThisId = "No device was found with this id.";
		public const string Exception_NoUniqueNameComponentOnTypeWithName = "The type has no unique name component.";

		/// <summary>
		/// Message for a device type that is registered a second time.
		/// </summary>
		public static string DeviceTypeHasAlreadyBeenRegistered(string typeName)
		{
			return "The device type " + typeName + " has already been registered.";
		}

		/// <summary>
		/// Message for a bus type that is registered a second time.
		/// </summary>
		public static string BusTypeHasAlreadyBeenRegistered(string typeName)
		{
			return "The bus type " + typeName + " has already been registered.";
		}
	}
}
