/*
 * Base class for live devices found at runtime. It owns the device's list of bus interfaces, works
 * out a display name from the device configuration, and raises availability, online, name and
 * notification events on behalf of subclasses. Subclasses supply the abstract state, load
 * interfaces through AssignBusInterfaces, and call the protected Fire methods when their state
 * changes. The generic subclass adds a typed identifier and fixes GetIdentifierString to that
 * identifier's text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.DeviceManagement
{
	public abstract class LiveDevice : ILiveDevice
	{
		private readonly List<LiveBusInterface> _busInterfaces;
		private readonly LiveDeviceType _deviceType;
		private readonly IDevicesManager _owner;
		/// <summary>
		/// Made once in the constructor as a wrapper around _busInterfaces, so BusInterfaces always
		/// returns this same object, which shows the current contents after AssignBusInterfaces or
		/// ResetBusInterfaces.
		/// </summary>
		private readonly ReadOnlyCollection<LiveBusInterface> _readonlyBusInterfaces;
		private bool _doUpdateSystemDeviceNameOnLiveDeviceNameChanged;
		/// <summary>
		/// Starts as the localized "Unknown" and is replaced by each non-empty configured name that
		/// Name reads.
		/// </summary>
		private string _lastKnownDeviceName = Localizer.Localize( "unknown", "Unknown" );

		protected LiveDevice( DevicesManager owner, LiveDeviceType deviceType )
		{
			_owner = owner;
			_deviceType = deviceType;

			DoUpdateSystemDeviceNameOnLiveDeviceNameChanged = true;

			_busInterfaces = new List<LiveBusInterface>();
			_readonlyBusInterfaces = _busInterfaces.AsReadOnly();
		}

		public string Name
		{
			get
			{
				// Yields null when there is no DeviceConfiguration. A null or empty name keeps the
				// previous value, so once "Lamp" has been read, an empty setting still gives
				// "Lamp".
				string deviceName = DeviceConfiguration?.GetPropertyValue( DeviceConfiguration.NameProperty );
				if ( !String.IsNullOrEmpty( deviceName ) ) _lastKnownDeviceName = deviceName;

				return _lastKnownDeviceName;
			}
		}
		public LiveDeviceType DeviceType
		{
			get { return _deviceType; }
		}
		public IDevicesManager Owner
		{
			get { return _owner; }
		}

		public ReadOnlyCollection<LiveBusInterface> BusInterfaces
		{
			get { return _readonlyBusInterfaces; }
		}
		public bool DoUpdateSystemDeviceNameOnLiveDeviceNameChanged
		{
			get { return _doUpdateSystemDeviceNameOnLiveDeviceNameChanged; }
			set { _doUpdateSystemDeviceNameOnLiveDeviceNameChanged = value; }
		}

		public event EventHandler IsAvailableChanged;
		public event EventHandler IsOnlineChanged;
		public event EventHandler<ValueChangedEventArgs<string>> DeviceNameChanged;
		public event EventHandler DeviceNotificationOccurred;

		public abstract bool IsOnline { get; }
		public abstract bool IsAvailable { get; }

		public abstract bool IsDeviceNotificationEnabled { get; set; }
		public abstract IDeviceConfiguration DeviceConfiguration { get; protected set; }

		public abstract void AssignSystemDevice( ISystemDevice systemDevice );
		public abstract void RemoveSystemDevice();

		/// <summary>
		/// Returns the interface only if exactly one matches. If none match, or a second match is
		/// found, it returns null; with two interfaces of the type, the second hit resets found to
		/// null and stops the loop.
		/// </summary>
		public LiveBusInterface FindSoleInterface( BusInterfaceType interfaceType )
		{
			LiveBusInterface found = null;
			for ( int i = 0 ; i < _busInterfaces.Count ; i++ )
			{
				LiveBusInterface busInterface = _busInterfaces[i];
				if ( busInterface.Type == interfaceType )
				{
					if ( found == null )
					{
						found = busInterface;
					} else
					{
						found = null;
						break;
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Builds a new list on each call, so later changes to the device's interfaces do not show
		/// in the result.
		/// </summary>
		public ReadOnlyCollection<LiveBusInterface> GetInterfaces( BusInterfaceType interfaceType )
		{
			List<LiveBusInterface> list = new List<LiveBusInterface>();
			for ( int i = 0 ; i < _busInterfaces.Count ; i++ )
			{
				LiveBusInterface busInterface = _busInterfaces[i];
				if ( busInterface.Type == interfaceType )
				{
					list.Add( busInterface );
				}
			}
			return list.AsReadOnly();
		}

		public virtual void NotifyAboutFirmwareUpdates()
		{ }

		/// <summary>
		/// Also empties the collection seen through BusInterfaces. Connections held by the removed
		/// interfaces are not touched.
		/// </summary>
		public void ResetBusInterfaces()
		{
			_busInterfaces.Clear();
		}
		public abstract string GetIdentifierString();

		/// <summary>
		/// The Fire methods do nothing when no handler is subscribed.
		/// </summary>
		protected void FireDeviceNotificationOccurred()
		{
			DeviceNotificationOccurred?.Invoke( this, EventArgs.Empty );
		}
		protected void FireIsAvailableChanged( EventArgs e )
		{
			IsAvailableChanged?.Invoke( this, e );
		}
		protected void FireIsOnlineChanged( EventArgs e )
		{
			IsOnlineChanged?.Invoke( this, e );
		}
		protected void FireDeviceNameChanged( ValueChangedEventArgs<string> e )
		{
			DeviceNameChanged?.Invoke( this, e );
		}

		/// <summary>
		/// Replaces the whole interface list in place, keeping the same BusInterfaces wrapper for
		/// callers.
		/// </summary>
		protected void AssignBusInterfaces( IEnumerable<LiveBusInterface> busInterfaces )
		{
			_busInterfaces.Clear();
			_busInterfaces.AddRange( busInterfaces );
		}
	}

	public abstract class LiveDevice<TIdentifierType> : LiveDevice
	{
		private TIdentifierType _identifier;

		protected LiveDevice( DevicesManager owner, LiveDeviceType deviceType )
			: base( owner, deviceType )
		{ }

		public TIdentifierType Identifier
		{
			get { return _identifier; }
			protected set { _identifier = value; }
		}
		public sealed override string GetIdentifierString()
		{
			// Returns null when Identifier is null, otherwise its ToString text.
			return Identifier?.ToString();
		}
	}
}
