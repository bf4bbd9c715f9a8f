/*
 * Maps the serial-number attribute of a device's sole TiUsb bus interface onto the
 * ControllerAttributeAccessor<string> hooks. Each hook finds that interface with
 * FindSoleInterface. When none is found, the getters return false with a null value and the setter
 * returns false without writing anything. Device types are filtered separately through
 * TiUsbInterfaceTypes.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using A;

namespace Torverex.Devices.Bus.Accessors
{
	/// <summary>
	/// Reads and writes the serial number string on a device's single TiUsb bus interface.
	/// </summary>
	internal sealed class TiUsbBusDeviceFixtureAccessor : ControllerAttributeAccessor<string>
	{
		/// <summary>
		/// The explicit cast means any IDevicesManager that is not a DevicesManager throws
		/// InvalidCastException here.
		/// </summary>
		public TiUsbBusDeviceFixtureAccessor(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
			: base((DevicesManager) devicesManager, synchronizationTarget) { }

		public override IAttributeAccessorBase? GetAttributeAccessor(ISystemDevice device)
		{
			// The null-conditional call makes this return null when the device has no sole TiUsb
			// interface.
			return ((IAttributedElement?) device.FindSoleInterface(TiUsbBusInterface.Type))?.GetAttribute(TiUsbBusInterface.AttributeSerialNo);
		}

		public override bool TryGetDefaultValue(ISystemDevice device, out object? defaultValue)
		{
			if (device.FindSoleInterface(TiUsbBusInterface.Type) != null) {
				// The default is an empty string. IsEmptyValue also treats the null produced by a
				// missing interface as empty.
				defaultValue = string.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(ISystemDevice device, out string? value)
		{
			// The interface is looked up again on each call rather than cached.
			IBusInterface ? busInterface = device.FindSoleInterface(TiUsbBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(TiUsbBusInterface.AttributeSerialNo);
				return true;
			} else {
				value = null;
				return false;
			}
		}

		protected override bool TrySetValue(ISystemDevice device, string? value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(TiUsbBusInterface.Type);

			if (busInterface != null) {
				// A null value is written through unchanged, and IsEmptyValue later counts it as
				// empty.
				busInterface.SetAttributeValue(TiUsbBusInterface.AttributeSerialNo, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(string? value)
		{
			// Null and "" are both empty. Whitespace-only serial numbers count as set.
			return string.IsNullOrEmpty(value);
		}

		protected override bool IsSupportedDeviceType(ISystemDeviceType deviceType)
		{
			// Type support is decided apart from whether the interface actually exists on a
			// device.
			return TiUsbInterfaceTypes.IsSupportedType(deviceType);
		}
	}
}
