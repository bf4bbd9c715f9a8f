/*
 * Maps serial RS-485 endpoint system devices to a Guid address for the address-based endpoint
 * handler base. The address is stored in the ModbusDeviceId attribute of the device's sole
 * SerialRs485EndpointBusInterface. Every address method first looks up that interface and reports
 * failure (false, null or Guid.Empty) when the device has none. Guid.Empty serves as the empty
 * address.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Interfaces.Serial.Topology;
namespace Torverex.Devices.DeviceManagement.Handlers
{
	internal sealed class SerialRs485EndpointHandler : AddressBasedEndpointDeviceHandler<Guid>
	{
		public SerialRs485EndpointHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
			: base(parent, synchronizationTarget) { }
		public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
		{
			// The null-conditional below yields a null accessor when the device has no such
			// interface, instead of throwing.
			var @interface = (IAttributedElement) systemDevice.FindSoleInterface(SerialRs485EndpointBusInterface.Type);
			return @interface?.GetAttribute(SerialRs485EndpointBusInterface.AttributeModbusDeviceId);
		}
		/// <summary>
		/// Succeeds only for devices that carry the endpoint bus interface, so devices without it
		/// have no empty address at all.
		/// </summary>
		public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
		{
			if (systemDevice.FindSoleInterface(SerialRs485EndpointBusInterface.Type) != null)
			{
				emptyAddress = Guid.Empty;
				return true;
			}
			emptyAddress = null;
			return false;
		}
		protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out Guid address)
		{
			var @interface = systemDevice.FindSoleInterface(SerialRs485EndpointBusInterface.Type);
			if (@interface != null)
			{
				address = @interface.GetAttributeValue(SerialRs485EndpointBusInterface.AttributeModbusDeviceId);
				return true;
			}
			address = Guid.Empty;
			return false;
		}
		/// <summary>
		/// Returns false and writes nothing when the interface is missing, so callers can tell an
		/// unsupported device from a successful write.
		/// </summary>
		protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, Guid address)
		{
			var @interface = systemDevice.FindSoleInterface(SerialRs485EndpointBusInterface.Type);
			if (@interface != null)
			{
				@interface.SetAttributeValue(SerialRs485EndpointBusInterface.AttributeModbusDeviceId, address);
				return true;
			}
			return false;
		}
		protected override bool IsEmptyOrDefault(Guid address)
		{
			return address == Guid.Empty;
		}
		protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
		{
			return SerialRs485EndpointTypes.IsSupportedType(type);
		}
		/// <summary>
		/// Creates nothing: it only looks up the device already managed by the parent and reports
		/// it as changed. It returns false when the parent has no managed device for this system
		/// device.
		/// </summary>
		public override bool AddVirtualLiveDevice(ILiveDevice liveDevice, ISystemDevice systemDevice,
			List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces,
			List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices)
		{
			var managedDevice = _parent.GetManagedDevice(systemDevice);
			if (managedDevice != null)
			{
				changedEndpointDevices.Add(managedDevice);
				return true;
			}
			return false;
		}
	}
}
