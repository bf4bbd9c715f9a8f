/*
 * Mirrors the show model's system devices into a tracked set and reports each difference to the
 * devices manager as resolved or unresolved. The base ShowTopologyObserver drives it:
 * LoadFromModel reconciles the whole list, OnDevicesCreated and OnDevicesDeleted apply single
 * changes, and Clear reports everything tracked as unresolved. Attribute changes are forwarded
 * only when their descriptor is one of a fixed set of identifying descriptors. Set membership is
 * decided by SystemDeviceNameComparer.
 */
using Torverex.Contracts.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using System.Collections.Generic;

using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.VideoInput.Contracts.DeviceManagement;


namespace Torverex.Devices.Configuration
{
	/// <summary>
	/// Keeps the devices manager in step with the system devices of the show model, and passes
	/// on changes to the attributes that identify a device.
	/// </summary>
	class LiveDevicesShowTopologyObserver : ShowTopologyObserver, ILiveDevicesShowTopologyObserver
	{
		/// <summary>
		/// Not readonly because LoadFromModel replaces it. Every set built here uses
		/// SystemDeviceNameComparer, so ExceptWith compares devices the same way on both sides.
		/// </summary>
		private HashSet<ISystemDevice> mAssignedSystemDevices = new HashSet<ISystemDevice>( new SystemDeviceNameComparer() );
		private readonly IAttributeDescriptorBase[] mAttributeDescriptors;
		private readonly A.DevicesManager mDeviceSynchronizer;


		public LiveDevicesShowTopologyObserver( ISystemModel model, 
												A.DevicesManager deviceSynchronizer, 
												IVideoSourceCaptureDeviceBusInterface captureDevice,
												IVideoSourceNetworkStreamBusInterface network ) : base(model)
		{
			mDeviceSynchronizer = deviceSynchronizer;

			// Two entries come from the injected capture-device and network-stream interfaces; the
			// rest are static. The attribute handlers compare against this array by reference.
			mAttributeDescriptors = new IAttributeDescriptorBase[]
			{
				EthernetBusInterface.AttributeMac,
				SymplBusInterface.AttributeUniqueId,
				TiUsbBusInterface.AttributeSerialNo,
				EBusEndpointBusInterface.AttributeUid,
				DaliLineInputBusInterface.AttributeDeviceAddress,
				MDnsDiscoverableBusInterface.AttributeIdentifier,
				SymplTraceSensorBus.AttributeIdentifier,
                captureDevice.AttributeIdentifier,
				network.AttributeIp
			};
		}


		protected override void Clear()
		{
			// The devices are reported before the set is emptied, since afterwards there would be
			// nothing left to report.
			mDeviceSynchronizer.OnSystemDevicesUnresolved( mAssignedSystemDevices );
			mAssignedSystemDevices.Clear();
		}

		protected override void LoadFromModel( UpdateCallerType callerType )
		{
			// A full reconcile runs only when the counts differ or the model flags a list change
			// during a silent update. With equal counts and no flag, nothing is reported.
			if( mAssignedSystemDevices.Count != Model.Devices.Count ||
				Model.DeviceListChangedDuringSilentUpdate )
			{
				// Add all devices that are now missing ...
				var add = new HashSet<ISystemDevice>( Model.Devices, new SystemDeviceNameComparer() );
				// Example: tracked {A, B} and model {B, C} give add = {C} here and remove = {A}
				// below.
				add.ExceptWith( mAssignedSystemDevices );

				// Simple solution here: remove all devices that are currently
				// no longer part of the model ...
				var remove = new HashSet<ISystemDevice>( mAssignedSystemDevices, new SystemDeviceNameComparer() );
				remove.ExceptWith( Model.Devices );

				// The set is replaced before notifying, so it already equals the model while the
				// manager handles the calls; removals are reported before additions.
				mAssignedSystemDevices = new HashSet<ISystemDevice>( Model.Devices, new SystemDeviceNameComparer() );

				mDeviceSynchronizer.OnSystemDevicesUnresolved( remove );
				mDeviceSynchronizer.OnSystemDevicesResolved( add );
			}
		}

		protected override void OnDevicesCreated( ISystemDevice[] devices )
		{
			// The manager is told first, then the devices are tracked. A device that the comparer
			// finds equal to one already tracked is not added twice.
			mDeviceSynchronizer.OnSystemDevicesResolved( devices );

			foreach( var device in devices )
			{
				mAssignedSystemDevices.Add( device );
			}
		}

		protected override void OnDevicesDeleted( ISystemDevice[] devices )
		{
			mDeviceSynchronizer.OnSystemDevicesUnresolved( devices );

			foreach( var device in devices )
			{
				mAssignedSystemDevices.Remove( device );
			}
		}

		/// <summary>
		/// Forwards to OnAttributeValueChanged. The loop does not stop at the first match, so a
		/// descriptor listed twice would be forwarded twice.
		/// </summary>
		protected override void OnAttributeChanging( Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute )
		{
			for( int index = 0; index < mAttributeDescriptors.Length; index++ )
			{
				if( attribute.Descriptor == mAttributeDescriptors[ index ] )
				{
					mDeviceSynchronizer.OnAttributeValueChanged( attribute );
				}
			}
		}

		/// <summary>
		/// Uses the same descriptor filter as OnAttributeChanging, but forwards to OnElementAdded.
		/// </summary>
		protected override void OnAttributeChanged( IAttributeAccessorBase attribute )
		{
			for( int index = 0; index < mAttributeDescriptors.Length; index++ )
			{
				if( attribute.Descriptor == mAttributeDescriptors[ index ] )
				{
					mDeviceSynchronizer.OnElementAdded( attribute );
				}
			}
		}
	}
}
