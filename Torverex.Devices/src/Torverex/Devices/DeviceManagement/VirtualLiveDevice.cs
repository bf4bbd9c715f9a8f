using Torverex.Devices.Contracts.Internal.DeviceManagement;


namespace Torverex.Devices.DeviceManagement
{
	/// <summary>
	/// A live device that exists in software only and is attached to the interface of a system
	/// device through <see cref="IDevicesManagerInternal.AddVirtualLiveDevice"/>; it is told when
	/// it is detached again.
	/// </summary>
	public abstract class VirtualLiveDevice : LiveDevice
	{
		protected VirtualLiveDevice( IDevicesManager devicesManager, LiveDeviceType type )
			: base( devicesManager, type )
		{
		}

		/// <summary>
		/// Called after the device has been detached from its managed interface and its system device.
		/// </summary>
		public abstract void OnUnplugged();
	}
}
