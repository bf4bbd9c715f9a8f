/*
 * Keeps the DevicesManager's set of system devices in line with the SystemModel. It does this on a
 * full load, on device creation and deletion, and when an attribute that identifies a device on
 * its bus is about to change or has changed. _addedDevices records every system device handed to
 * the manager, compared by SystemDeviceIdentityComparer, so a reload can work out which devices to
 * add and which to remove. All calls to the manager go through its silent add and remove methods.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using A;

namespace Torverex.Devices.DeviceManagement
{
	public class LiveDevicesShowTopologyObserver : ShowTopologyObserver
	{
		/// <summary>
		/// Attribute descriptors whose changes trigger the manager's Before/AfterUpdateTopology
		/// pair. Other attributes are ignored.
		/// </summary>
		private readonly AttributeDescriptorBase[] _attributeObservers = new AttributeDescriptorBase[] {
			 // Ethernet
			 EthernetBusInterface.AttributeMac,
			 // SymPl
			 SymplBusInterface.AttributeUniqueId,
			 // TI USB
			 TiUsbBusInterface.AttributeSerialNo,
			 // EBus
			 EBusEndpointBusInterface.AttributeUid,
			 // DaliLine
			 DaliLineInputBusInterface.AttributeDeviceAddress,
			 // MDns
			 MDnsDiscoverableBusInterface.AttributeIdentifier,
			 // SymPl Trace
			 SymplTraceSensorBus.AttributeIdentifier
		 };

		public LiveDevicesShowTopologyObserver( SystemModel model, DevicesManager deviceManager )
			: base( model )
		{
			_deviceManager = deviceManager;
		}

		protected override void Clear()
		{
			// Takes back from the manager every device this observer added, then forgets them,
			// leaving both sides empty.
			_deviceManager.RemoveSystemDevicesSilently( _addedDevices );
			_addedDevices.Clear();
		}

		protected override void LoadFromModel( UpdateCallerType callerType )
		{
			// Skipped when the counts match and the model's DeviceListChangedDuringSilentUpdate
			// flag is clear. A swap that keeps the count the same is therefore picked up only
			// through that flag.
			if ( _addedDevices.Count != Model.Devices.Count || Model.DeviceListChangedDuringSilentUpdate )
			{
				// Example: tracked {A,B} and model {B,C,D} give new {C,D} and removed {A}. Both
				// differences use the identity comparer.
				HashSet<ISystemDevice> newDevices = new HashSet<ISystemDevice>( Model.Devices, new SystemDeviceIdentityComparer() );
				newDevices.ExceptWith( _addedDevices );

				HashSet<ISystemDevice> removedDevices = new HashSet<ISystemDevice>( _addedDevices, new SystemDeviceIdentityComparer() );
				removedDevices.ExceptWith( Model.Devices );

				// The tracking set is replaced with the model's current devices before the manager
				// is updated. Removals are sent before additions.
				_addedDevices = new HashSet<ISystemDevice>( Model.Devices, new SystemDeviceIdentityComparer() );

				_deviceManager.RemoveSystemDevicesSilently( removedDevices );
				_deviceManager.AddSystemDevicesSilently( newDevices );
			}
		}
		protected override void OnDevicesCreated( ISystemDevice[] devices )
		{
			_deviceManager.AddSystemDevicesSilently( devices );
			foreach ( ISystemDevice device in devices )
			{
				_addedDevices.Add( device );
			}
		}

		protected override void OnDevicesDeleted( ISystemDevice[] devices )
		{
			_deviceManager.RemoveSystemDevicesSilently( devices );
			foreach ( ISystemDevice device in devices )
			{
				_addedDevices.Remove( device );
			}
		}

		/// <summary>
		/// Paired with OnAttributeChanged: the manager gets BeforeUpdateTopology before a watched
		/// attribute changes and AfterUpdateTopology after it.
		/// </summary>
		protected override void OnAttributeChanging( AttributeAccessorBase attribute )
		{
			for ( int i = 0 ; i < _attributeObservers.Length ; i++ )
			{
				if ( attribute.Descriptor == _attributeObservers[i] )
				{
					_deviceManager.BeforeUpdateTopology( attribute );
				}
			}
		}
		protected override void OnAttributeChanged( AttributeAccessorBase attribute )
		{
			for ( int i = 0 ; i < _attributeObservers.Length ; i++ )
			{
				if ( attribute.Descriptor == _attributeObservers[i] )
				{
					_deviceManager.AfterUpdateTopology( attribute );
				}
			}
		}
		private readonly DevicesManager _deviceManager;
		/// <summary>
		/// The system devices currently handed to the manager. It is replaced on a reload and
		/// edited on create and delete events.
		/// </summary>
		private HashSet<ISystemDevice> _addedDevices = new HashSet<ISystemDevice>( new SystemDeviceIdentityComparer() );
	}
}
