/*
 * Handles the Modbus device id attribute, a Guid, on a device's SerialRs485EndpointBusInterface
 * for the EndpointAttributeAccessor<Guid> hooks, limited to the types SerialRs485EndpointTypes
 * accepts. Get, set, default and attribute-accessor lookups all go through FindSoleInterface. They
 * fall back to false or null when that interface is missing, and Guid.Empty serves as both the
 * default and the empty value. It also overrides TryCollectDevices so that a collected device is
 * reported only as changed.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Serial.Topology;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class SerialRs485EndpointAccessor : EndpointAttributeAccessor<Guid>
	{
		public SerialRs485EndpointAccessor(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
			: base(devicesManager, synchronizationTarget) { }

		public override IAttributeAccessorBase? GetAttributeAccessor(ISystemDevice device)
		{
			return ((IAttributedElement?) device.FindSoleInterface(SerialRs485EndpointBusInterface.Type))?.GetAttribute(SerialRs485EndpointBusInterface.AttributeModbusDeviceId);
		}

		public override bool TryGetDefaultValue(ISystemDevice device, out object? defaultValue)
		{
			if (device.FindSoleInterface(SerialRs485EndpointBusInterface.Type) != null) {
				defaultValue = Guid.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(ISystemDevice device, out Guid value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(SerialRs485EndpointBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(SerialRs485EndpointBusInterface.AttributeModbusDeviceId);
				return true;
			} else {
				value = Guid.Empty;
				return false;
			}
		}

		protected override bool TrySetValue(ISystemDevice device, Guid value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(SerialRs485EndpointBusInterface.Type);

			if (busInterface != null) {
				busInterface.SetAttributeValue(SerialRs485EndpointBusInterface.AttributeModbusDeviceId, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(Guid value)
		{
			return value == Guid.Empty;
		}

		protected override bool IsSupportedDeviceType(ISystemDeviceType deviceType)
		{
			return SerialRs485EndpointTypes.IsSupportedType(deviceType);
		}

		/// <summary>
		/// Resolves the managed device for systemDevice through the base class's devicesManager and
		/// appends it to changedDevices only. liveDevice and the added, removed and moved lists are
		/// left untouched. When no managed device is found it returns false and adds nothing. The
		/// explicit cast throws InvalidCastException if the returned object is not a ManagedDevice.
		/// </summary>
		public override bool TryCollectDevices(ILiveDevice liveDevice, ISystemDevice systemDevice, List<ManagedDevice> addedDevices, List<ManagedDevice> removedDevices, List<ManagedDevice> movedDevices, List<ManagedDevice> changedDevices)
		{
			ManagedDevice ? managedDevice = (ManagedDevice) base.devicesManager.GetManagedDevice(systemDevice);

			if (managedDevice != null) {
				changedDevices.Add(managedDevice);
				return true;
			} else
				return false;
		}
	}
}
