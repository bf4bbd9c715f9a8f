/*
 * Reads and writes the identifier string on a device's SymplTraceSensorBus slave interface through
 * the EndpointAttributeAccessor<string> hooks, for types in
 * SymplTraceDeviceTypes.SymplTraceSensorDevices. Each member looks up that interface with
 * FindSoleInterface and returns false, null or string.Empty when it is absent.
 */
using System.Linq;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.SymplTrace.Topology;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class SymplTraceSensorBusEndpointAccessor : EndpointAttributeAccessor<string>
	{
		public SymplTraceSensorBusEndpointAccessor(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
			: base(devicesManager, synchronizationTarget) { }

		public override IAttributeAccessorBase? GetAttributeAccessor(ISystemDevice device)
		{
			return ((IAttributedElement?) device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType))?.GetAttribute(SymplTraceSensorBus.AttributeIdentifier);
		}

		public override bool TryGetDefaultValue(ISystemDevice device, out object? defaultValue)
		{
			if (device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType) != null) {
				defaultValue = string.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(ISystemDevice device, out string value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(SymplTraceSensorBus.AttributeIdentifier);
				return true;
			} else {
				// string.Empty here matches the empty test below, so a missing interface yields an
				// identifier that counts as empty, alongside the false result.
				value = string.Empty;
				return false;
			}
		}

		protected override bool TrySetValue(ISystemDevice device, string value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

			if (busInterface != null) {
				busInterface.SetAttributeValue(SymplTraceSensorBus.AttributeIdentifier, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(string value)
		{
			// Only the empty string counts as empty. object.Equals returns false for null, so a
			// null identifier is not treated as unset.
			return object.Equals(string.Empty, value);
		}

		protected override bool IsSupportedDeviceType(ISystemDeviceType deviceType)
		{
			// LINQ Contains checks membership in the sensor device list with default equality.
			return SymplTraceDeviceTypes.SymplTraceSensorDevices.Contains(deviceType);
		}
	}
}
