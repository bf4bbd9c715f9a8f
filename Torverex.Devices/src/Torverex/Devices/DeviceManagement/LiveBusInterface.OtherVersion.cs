/*
 * Represents one bus port of a live device and records which LiveBusRole it is plugged into.
 * Assigning BusConnection keeps both sides in step through the role's Connect and Disconnect.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.DeviceManagement
{
	public sealed class LiveBusInterface
	{
		/// <summary>
		/// Written only by LiveBusRole.Connect and Disconnect, so the role's device set and this
		/// field change together.
		/// </summary>
		internal LiveBusRole Connection;
		private readonly LiveDevice _owner;
		private readonly BusInterfaceType _interfaceType;

		internal LiveBusInterface( ILiveDevice owner, BusInterfaceType interfaceType )
		{
			// The cast throws InvalidCastException if the owner is not a LiveDevice.
			_owner = (LiveDevice)owner;
			_interfaceType = interfaceType;
		}

		public LiveDevice Device
		{
			get { return _owner; }
		}
		public BusInterfaceType Type
		{
			get { return _interfaceType; }
		}
		public LiveBusRole BusConnection
		{
			get
			{
				return Connection;
			}
			set
			{
				// The old role is left first, so if the new role's Connect throws on a type
				// mismatch, the interface ends up with no connection. Assigning null just
				// disconnects.
				if ( Connection != value )
				{
					Connection?.Disconnect( this );
					value?.Connect( this );
				}
			}
		}
	}
}
