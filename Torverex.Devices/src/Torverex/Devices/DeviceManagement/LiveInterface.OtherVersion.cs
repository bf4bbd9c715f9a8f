/*
 * Live device acting as a bus interface host. It adds a mute state, seeded from the owning
 * manager, and a removal hook that tears down everything connected to the other roles of its
 * buses.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using A;

namespace Torverex.Devices.DeviceManagement
{
	public abstract class LiveInterface<TIdentifierType> : LiveDevice<TIdentifierType>, IWatchesDeviceRemoval
	{
		private bool _isMuted;

		protected LiveInterface( DevicesManager owner, LiveDeviceType deviceType )
			: base( owner, deviceType )
		{
			// Takes the manager's mute state when it is built; later changes to the manager's
			// state are not followed here.
			_isMuted = owner.IsMuted;
		}

		public bool IsMuted
		{
			get { return _isMuted; }
			set
			{
				// OnIsMutedChanged runs before the field is stored, so inside it IsMuted still
				// returns the old value and the new one comes as the argument.
				if ( value != _isMuted )
					OnIsMutedChanged( value );

				_isMuted = value;
			}
		}

		protected virtual void OnIsMutedChanged( bool mute )
		{ }

		/// <summary>
		/// For each connected interface, every device on the other roles of the same bus is
		/// disconnected and its live device removed from the owner. Devices on this interface's own
		/// role stay.
		/// </summary>
		void IWatchesDeviceRemoval.DeviceRemovalHook()
		{
			for ( int i = 0 ; i < BusInterfaces.Count ; i++ )
			{
				LiveBusInterface busInterface = BusInterfaces[i];
				if ( busInterface.BusConnection != null )
				{
					var roles = busInterface.BusConnection.Bus.Roles;
					for ( int j = 0 ; j < roles.Count ; j++ )
					{
						LiveBusRole role = roles[j];
						if ( role != busInterface.BusConnection )
						{
							// A copy is iterated because Disconnect removes from the role's set,
							// which would break a direct foreach.
							var devices = new List<LiveBusInterface>( role.Devices );
							foreach ( LiveBusInterface device in devices )
							{
								role.Disconnect( device );
								Owner.RemoveLiveDevice( device.Device );
							}
						}
					}
				}
			}
		}
	}
}
