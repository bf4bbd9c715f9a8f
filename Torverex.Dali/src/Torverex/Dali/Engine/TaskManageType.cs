namespace Torverex.Dali.Engine
{
	/// <summary>
	/// The task manage type is used to 
	/// define the asynchronous behaviour 
	/// of the background thread.
	/// </summary>
	public enum TaskManageType
	{
		/// <summary>
		/// Task is defined by method call.
		/// </summary>
		Manual,
		/// <summary>
		/// The current task is processed permanently.
		/// </summary>
		ContinuousLoop,
		/// <summary>
		/// Start a thread to scan DALI devices.
		/// </summary>
		ScanDevices,
		/// <summary>
		/// Start a thread to scan DALI devices and remove multiple short addresses.
		/// </summary>
		ScanDevicesAndRemoveMultipleShortAddresses,
		/// <summary>
		/// Start a thread to address all DALI bus devices.
		/// </summary>
		AddressAllDevices,
		/// <summary>
		/// Start a thread to address DALI bus devices which are not already addressed.
		/// </summary>
		AddressUnaddressedDevices,
		/// <summary>
		/// Stop scanning DALI devices.
		/// </summary>
		StopScanOrAddressDevices
	}
}
