/*
 * One role on a live bus, holding the set of bus interfaces attached to it. Connect and Disconnect
 * update this set and the interface's Connection field together, so LiveBusInterface.BusConnection
 * and Devices agree.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.Devices.DeviceManagement
{
	public sealed class LiveBusRole
	{
		/// <summary>
		/// A HashSet, so each interface appears at most once and Devices has no defined order.
		/// </summary>
		private readonly HashSet<LiveBusInterface> _devices = new HashSet<LiveBusInterface>();
		private readonly LiveBus _bus;
		private readonly BusRoleDescriptor _descriptor;

		public LiveBusRole( LiveBus bus, BusRoleDescriptor descriptor )
		{
			_bus = bus;
			_descriptor = descriptor;
		}

		public LiveBus Bus
		{
			get { return _bus; }
		}
		public BusRoleDescriptor Descriptor
		{
			get { return _descriptor; }
		}
		public IEnumerable<LiveBusInterface> Devices
		{
			get { return _devices; }
		}
		public bool IsConnected()
		{
			return _devices.Count > 0;
		}

		public void Connect( LiveBusInterface busInterface )
		{
			// The interface's type must equal the role descriptor's InterfaceType, otherwise
			// ArgumentException is thrown before any state changes.
			if ( busInterface.Type != Descriptor.InterfaceType )
				throw new ArgumentException( Localizer.Localize( "busInterfaceMismatch", "The bus interface doesn't match the requested bus feature" ) );

			// Connecting an interface that is already on this role does nothing.
			if ( busInterface.BusConnection != this )
			{
				_devices.Add( busInterface );
				busInterface.Connection = this;
			}
		}
		public void Disconnect( LiveBusInterface busInterface )
		{
			// Does nothing unless the interface is currently on this role, so it is harmless to
			// call twice.
			if ( busInterface.BusConnection == this )
			{
				_devices.Remove( busInterface );
				busInterface.Connection = null;
			}
		}
	}
}
