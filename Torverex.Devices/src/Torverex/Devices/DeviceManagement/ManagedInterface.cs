/*
 * Managed device for an interface that can copy its live bus topology into the system model.
 * PreconfigureTopology pairs live and system bus interfaces by position. Where a live interface is
 * connected and its system partner is not, it creates and names a system bus and connects the
 * partner. It then creates system devices for the live devices on the bus's other roles that have
 * none yet.
 */
using System;
using System.Linq;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
	public class ManagedInterface : ManagedDevice, IManagedInterfaceInternal
	{
		internal ManagedInterface( IDevicesManagerInternal owner, ISystemDevice systemDevice, ISynchronizationTarget synchronizationTarget )
			: base( owner, systemDevice, synchronizationTarget )
		{
			// Live device may not have been created yet
			LiveDevice = null;
		}
		/// <summary>
		/// Requires a live device. The null check runs after the base constructor has already
		/// received it.
		/// </summary>
		internal ManagedInterface( IDevicesManagerInternal owner, ILiveDevice liveDevice, ISystemDeviceType deviceType, ISynchronizationTarget synchronizationTarget )
			: base( owner, liveDevice, deviceType, synchronizationTarget )
		{
			if ( liveDevice == null ) throw new ArgumentNullException();

			LiveDevice = liveDevice;
		}

		public void PreconfigureTopology()
		{
			ILiveDevice liveDevice = LiveDevice;
			ISystemDevice systemDevice = SystemDevice;
			// Needs both sides present and the same number of interfaces, since pairs are matched
			// only by index.
			if ( liveDevice == null || systemDevice == null ) return;
			if ( liveDevice.BusInterfaces.Count != systemDevice.BusInterfaces.Count ) return;
			for ( int busIndex = 0 ; busIndex < liveDevice.BusInterfaces.Count ; busIndex++ )
			{
				ILiveBusInterface liveBusInterface = liveDevice.BusInterfaces[busIndex];
				IBusInterface systemInterface = systemDevice.BusInterfaces[busIndex];
				// A pair is handled only when the types agree and the live interface is attached
				// to a bus.
				if ( liveBusInterface.Type == systemInterface.Descriptor.Type
					&& liveBusInterface.BusConnection != null )
				{
					if ( systemInterface.BusConnection == null )
					{
						// Create bus
						IBus bus = systemDevice.Model.Create( liveBusInterface.BusConnection.Bus.Type );
						Torverex.Contracts.Internal.IUniqueNameComponent nameRule = bus.Model.FindUniqueNameComponent( bus.Type );
						// With the default format, a DisplayName of "Hub" at busIndex 0 gives "Hub
						// 1". A unique-name rule for the bus type may then adjust it.
						string desiredBusName = String.Format(Localizer.Localize("predefinedTopologyItemName", "{0} {1}"), DisplayName, busIndex + 1);
						if ( nameRule != null )
						{
							desiredBusName = nameRule.SuggestName( desiredBusName, false );
						}
						bus.Name = desiredBusName;
						IBusRole role = bus.GetRole( liveBusInterface.BusConnection.Descriptor );
						systemInterface.BusConnection = role;
					}
					// Checked again so devices are created only once the system interface is
					// connected, either beforehand or through the bus just made.
					if ( systemInterface.BusConnection != null )
					{
						// There's at least one bus that welcomes our interface
						for ( int roleIndex = 0 ; roleIndex < liveBusInterface.BusConnection.Bus.Roles.Count ; roleIndex++ )
						{
							ILiveBusRole busRole = liveBusInterface.BusConnection.Bus.Roles[roleIndex];
							// A role is skipped when the first device it enumerates is this
							// interface. An empty role yields null, passes the test, and its loop
							// does nothing.
							if ( busRole.Devices.FirstOrDefault() != liveBusInterface )
							{
								foreach ( ILiveBusInterface connectedDevice in busRole.Devices )
								{
									ManagedDevice connectedManagedDevice = (ManagedDevice)connectedDevice.Device.Owner.GetManagedEndpointDevice( connectedDevice.Device );
									// Only managed devices that exist and have no system device
									// yet get one, so running this again creates no duplicates for
									// them.
									if ( connectedManagedDevice != null && connectedManagedDevice.SystemDevice == null )
									{
										// Creates exactly one system device of the managed
										// device's type and names it after its DisplayName. It is
										// given to the live device before being recorded on the
										// managed device.
										ISystemDevice otherSystemDevice = systemDevice.Model.Create( connectedManagedDevice.DeviceType, 1 )[0];
										otherSystemDevice.Name = connectedManagedDevice.DisplayName;
										connectedManagedDevice.LiveDevice.AssignSystemDevice( otherSystemDevice );
										connectedManagedDevice.SystemDevice = otherSystemDevice;
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
