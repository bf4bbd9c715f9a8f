/*
 * Holds the live view of one bus: when it is built, it creates one LiveBusRole for each role
 * descriptor of its BusType, and the role list stays fixed afterwards. Roles can then be found by
 * descriptor or by name. The read-only Roles wrapper shows the same list that Initialize fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.DeviceManagement
{
	public sealed class LiveBus
	{
		/// <summary>
		/// Filled once by Initialize, in the same order as Type.Roles; nothing here adds or removes
		/// roles later.
		/// </summary>
		private readonly List<LiveBusRole> _roles = new List<LiveBusRole>();
		private readonly ReadOnlyCollection<LiveBusRole> _readOnlyRoles;
		private readonly BusType _busType;
		private readonly DevicesManager _livedevicesManager;

		internal LiveBus( DevicesManager owner, BusType busType )
		{
			_livedevicesManager = owner;
			_busType = busType;
			// The wrapper is created before Initialize runs, but it reads through to _roles, so it
			// sees every role added.
			_readOnlyRoles = _roles.AsReadOnly();
			Initialize();
		}

		public ReadOnlyCollection<LiveBusRole> Roles
		{
			get { return _readOnlyRoles; }
		}
		public BusType Type
		{
			get { return _busType; }
		}
		public DevicesManager Owner
		{
			get { return _livedevicesManager; }
		}

		/// <summary>
		/// Returns the first role whose descriptor is == the given one, or null if there is none.
		/// </summary>
		public LiveBusRole GetRole( BusRoleDescriptor descriptor )
		{
			for ( int i = 0 ; i < _roles.Count ; i++ )
			{
				LiveBusRole role = _roles[i];
				if ( role.Descriptor == descriptor ) return role;
			}
			return null;
		}
		/// <summary>
		/// Matches Descriptor.Name exactly and returns the first hit, or null when no role has that
		/// name.
		/// </summary>
		public LiveBusRole FindRole( string name )
		{
			for ( int i = 0 ; i < _roles.Count ; i++ )
			{
				LiveBusRole role = _roles[i];
				if ( role.Descriptor.Name == name ) return role;
			}
			return null;
		}

		private void Initialize()
		{
			foreach ( BusRoleDescriptor descriptor in Type.Roles )
			{
				_roles.Add( new LiveBusRole( this, descriptor ) );
			}
		}
	}
}
