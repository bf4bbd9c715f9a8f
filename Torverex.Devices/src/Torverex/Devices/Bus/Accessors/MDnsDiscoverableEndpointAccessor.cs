/*
 * Reads and writes the string identifier attribute of a device's MDnsDiscoverableBusInterface
 * through the ControllerAttributeAccessor<string> hooks, for device types in
 * SymplTraceDeviceTypes.SymplTraceMasterDevices. Every member begins with FindSoleInterface.
 * Without that interface, reads and writes return false, no default is given and the attribute
 * accessor is null.
 */
using System.Linq;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using A;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class MDnsDiscoverableEndpointAccessor : ControllerAttributeAccessor<string>
	{
		public MDnsDiscoverableEndpointAccessor(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
			: base((DevicesManager) devicesManager, synchronizationTarget) { }

		public override IAttributeAccessorBase? GetAttributeAccessor(ISystemDevice device)
		{
			return ((IAttributedElement?) device.FindSoleInterface(MDnsDiscoverableBusInterface.Type))?.GetAttribute(MDnsDiscoverableBusInterface.AttributeIdentifier);
		}

		public override bool TryGetDefaultValue(ISystemDevice device, out object? defaultValue)
		{
			if (device.FindSoleInterface(MDnsDiscoverableBusInterface.Type) != null) {
				defaultValue = string.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(ISystemDevice device, out string? value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(MDnsDiscoverableBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier);
				return true;
			} else {
				value = null;
				return false;
			}
		}

		protected override bool TrySetValue(ISystemDevice device, string? value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(MDnsDiscoverableBusInterface.Type);

			if (busInterface != null) {
				// A null value is passed to the attribute as is; it is not turned into an empty
				// string here.
				busInterface.SetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(string? value)
		{
			// Null and the empty string both count as unset, so the string.Empty default and the
			// null returned for a missing interface are treated alike.
			return string.IsNullOrEmpty(value);
		}

		protected override bool IsSupportedDeviceType(ISystemDeviceType deviceType)
		{
			// Contains is the LINQ extension, so membership is decided by the element type's
			// default equality over the whole sequence.
			return SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(deviceType);
		}
	}
}
