/*
 * Base class for the live devices held by a devices manager. It holds the name, type, owner, the
 * list of bus interfaces, and the availability, online, name and notification events. Subclasses
 * supply state and system-device assignment through the abstract members and raise events through
 * the protected On methods. The interface list is exposed read-only; subclasses replace it with
 * SetInterfaces, and callers query it with FindSoleInterface or GetInterfaces.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;


namespace Torverex.Devices.DeviceManagement
{
	public abstract class LiveDevice : ILiveDevice
	{
		private readonly List<ILiveBusInterface>      mBusInterfaces;
		private readonly LiveDeviceType               mDeviceType;
		private readonly IDevicesManager              mOwner;
		private readonly ReadOnlyCollection<ILiveBusInterface> mBusInterfaceWrapper;
		/// <summary>
		/// The constructor sets this to true, so the false here never holds for a constructed
		/// device.
		/// </summary>
		private          bool                         mUpdateSystemName = false;
		/// <summary>
		/// Fallback returned until the configuration supplies a non-empty name.
		/// </summary>
		private          String                       mDeviceName = "Unnamed";


		//--------------------------------------------------------------
		//--------------------------------------------------------------
		//--------------------------------------------------------------
		// Properties.
		public String Name
		{
            get
            {
				// Example: a configured name "Hall" is cached and returned. If the configuration
				// later becomes null or yields an empty name, "Hall" is still returned, because
				// only non-empty values overwrite the cache.
				var name = DeviceConfiguration?.GetPropertyValue( DeviceConfiguration.NameProperty );

                if (String.IsNullOrEmpty(name) == false)
					mDeviceName = name;

				return mDeviceName;
			}
        }

		public LiveDeviceType DeviceType
		{
			get
			{
				return mDeviceType;
			}
		}

        public IDevicesManager Owner
		{
			get
			{
				return mOwner;
			}
		}

		public ReadOnlyCollection<ILiveBusInterface> BusInterfaces
		{
			get
			{
				return mBusInterfaceWrapper;
			}
		}

		/// <summary>
		/// Only stored here; this class itself does not read it.
		/// </summary>
		public bool DoUpdateSystemDeviceNameOnLiveDeviceNameChanged
		{
			get
			{
				return mUpdateSystemName;
			}
			set
			{
				mUpdateSystemName = value;
			}
		}


		//---
		// To be implemented by subclasses.
		//---
		public abstract bool IsOnline { get; }
		public abstract bool IsAvailable { get; }
		public abstract bool IsDeviceNotificationEnabled { get; set; }
		public abstract IDeviceConfiguration DeviceConfiguration { get; protected set; }

		public abstract void AssignSystemDevice( ISystemDevice systemDevice );
		public abstract void RemoveSystemDevice();
		public abstract String GetIdentifierString();


		//--------------------------------------------------------------
		//--------------------------------------------------------------
		//--------------------------------------------------------------
		// Event Sources
		public event EventHandler IsAvailableChanged;

		public event EventHandler IsOnlineChanged;

		public event EventHandler<ValueChangedEventArgs<String>> DeviceNameChanged;

		public event EventHandler DeviceNotificationOccurred;


		protected LiveDevice( IDevicesManager devicesManager, LiveDeviceType type )
		{
			mOwner          = devicesManager;
			mDeviceType     = type;
			mBusInterfaces  = new List< ILiveBusInterface >();
			mBusInterfaceWrapper = mBusInterfaces.AsReadOnly();
			mUpdateSystemName = true;
		}



		/// <summary>
		/// Finds out the only bus interface that is of given type. If there is more
		/// than one bus interface of that type, returns null.
		/// </summary>
		/// <param name="interfaceType">Type of the interface which is tested.</param>
		/// <returns></returns>
		public ILiveBusInterface FindSoleInterface( IBusInterfaceType interfaceType )
		{
			// Example: with interfaces of types X, Y, X, asking for X gives null at the second X;
			// asking for Y gives that Y; asking for an absent type gives null. Types are compared
			// by reference.
			ILiveBusInterface foundIface = null;

			for( int index = 0; index < mBusInterfaces.Count; index++ )
			{
				var busIface = mBusInterfaces[index];

				if( busIface.Type == interfaceType )
				{
					if( foundIface == null )
					{
						foundIface = busIface;
					}
					else
					{
						foundIface = null;
						break;
					}
				}
			}

			return foundIface;
		}



		public ReadOnlyCollection< ILiveBusInterface > GetInterfaces( IBusInterfaceType interfaceType )
		{
			// Builds a new list on each call, so the returned collection is a snapshot that later
			// SetInterfaces calls do not change.
			var interfaceList = new List< ILiveBusInterface >();

			for( int index = 0; index < mBusInterfaces.Count; index++ )
			{
				var busIface = mBusInterfaces[index];

				if( busIface.Type == interfaceType )
					interfaceList.Add( busIface );
			}

			return interfaceList.AsReadOnly();
		}



		public virtual void NotifyAboutFirmwareUpdates()
		{
			// By default, no updates are available.
		}

		public void ResetBusInterfaces()
		{
			// Only empties the list; the removed interfaces keep whatever role connection they
			// had.
			mBusInterfaces.Clear();
		}

		protected void OnIsAvailableChanged( EventArgs args )
		{
			// The null-conditional Invoke raises nothing when no handler is subscribed; the same
			// holds for the other raisers below.
			IsAvailableChanged?.Invoke( this, args );
		}

		protected void OnIsOnlineChanged( EventArgs args )
		{
			IsOnlineChanged?.Invoke( this, args );
		}

		protected void OnDeviceNameChanged( ValueChangedEventArgs<string> args )
		{
			DeviceNameChanged?.Invoke( this, args );
		}

		protected void OnDeviceNotificationOccured()
		{
			DeviceNotificationOccurred?.Invoke( this, EventArgs.Empty );
		}

		protected void SetInterfaces( IEnumerable< ILiveBusInterface > busInterfaces )
		{
			// Clears the list and then adds the new interfaces, so the read-only BusInterfaces
			// view shows the new set afterwards.
			mBusInterfaces.Clear();
			mBusInterfaces.AddRange( busInterfaces );
		}
	}
}
