/*
 * Exposes the MAC address attribute of a device's Ethernet bus interface as a PhysicalAddress for
 * the ControllerAttributeAccessor<PhysicalAddress> hooks. Every member looks up the Ethernet
 * interface through FindSoleInterface. When none is found, getting and setting return false and no
 * default or attribute accessor is offered. PhysicalAddress.None serves as the default, and
 * IsEmptyValue counts both it and null as empty, so a missing value and a defaulted one are
 * handled alike.
 */
using System.Net.NetworkInformation;
using A;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class ENetControllerAccessor : ControllerAttributeAccessor<PhysicalAddress>
	{
		/// <summary>
		/// The explicit cast to DevicesManager throws InvalidCastException if another
		/// IDevicesManager implementation is passed; a null manager passes through the cast
		/// unchanged.
		/// </summary>
		public ENetControllerAccessor(Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager devicesManager, Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget)
			: base((DevicesManager) devicesManager, synchronizationTarget) { }

		public override bool TryGetDefaultValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out object defaultValue)
		{
			if (device.FindSoleInterface(Torverex.Devices.Description.EthernetBusInterface.Type) != null) {
				defaultValue = PhysicalAddress.None;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		public override Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetAttributeAccessor(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device)
		{
			return ((Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement) device.FindSoleInterface(Torverex.Devices.Description.EthernetBusInterface.Type))?.GetAttribute(Torverex.Devices.Description.EthernetBusInterface.AttributeMac);
		}

		protected override bool TryGetValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out PhysicalAddress value)
		{
			Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(Torverex.Devices.Description.EthernetBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(Torverex.Devices.Description.EthernetBusInterface.AttributeMac);
				return true;
			} else {
				value = null;
				return false;
			}
		}

		protected override bool TrySetValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, PhysicalAddress value)
		{
			Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(Torverex.Devices.Description.EthernetBusInterface.Type);

			if (busInterface != null) {
				busInterface.SetAttributeValue(Torverex.Devices.Description.EthernetBusInterface.AttributeMac, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(PhysicalAddress value)
		{
			// PhysicalAddress.Equals compares address bytes, so any zero-length address counts as
			// empty, not only the None instance. Null must be checked too, because TryGetValue
			// sets null when the interface is missing.
			return (value == null) || PhysicalAddress.None.Equals(value);
		}

		protected override bool IsSupportedDeviceType(Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType deviceType)
		{
			return Torverex.Devices.Interfaces.Protocols.ENet.Topology.LegacyENetControllerTypes.IsSupportedType(deviceType);
		}
	}
}
