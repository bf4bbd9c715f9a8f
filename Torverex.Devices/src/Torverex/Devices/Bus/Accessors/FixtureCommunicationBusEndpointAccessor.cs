/*
 * Binds the unique-id attribute of a device's SymplBusInterface, typed as Guid, to the
 * ControllerAttributeAccessor<Guid> hooks for the node types listed by SymplNodeTypes. Each member
 * looks the interface up with FindSoleInterface. When it is missing, the member reports failure or
 * returns null instead of touching any attribute. Guid.Empty is both the default handed out and
 * the value IsEmptyValue treats as unset, so a defaulted node reads back as empty.
 */
using A;
namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class FixtureCommunicationBusEndpointAccessor : ControllerAttributeAccessor<global::System.Guid>
	{
		/// <summary>
		/// The cast to DevicesManager throws InvalidCastException for any other IDevicesManager
		/// implementation.
		/// </summary>
		public FixtureCommunicationBusEndpointAccessor(global::Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager devicesManager, global::Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget)
			: base((DevicesManager) devicesManager, synchronizationTarget) { }

		public override global::Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetAttributeAccessor(global::Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device)
		{
			return ((global::Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement) device.FindSoleInterface(global::Torverex.Devices.Description.SymplBusInterface.Type))?.GetAttribute(global::Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId);
		}

		public override bool TryGetDefaultValue(global::Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out object defaultValue)
		{
			if (device.FindSoleInterface(global::Torverex.Devices.Description.SymplBusInterface.Type) != null) {
				// Guid is a value type, so the boxed default is a Guid that unboxes directly to
				// the accessor's value type.
				defaultValue = global::System.Guid.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(global::Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out global::System.Guid value)
		{
			global::Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(global::Torverex.Devices.Description.SymplBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(global::Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId);
				return true;
			} else {
				// Guid.Empty only fills the out parameter; the false return is what tells the
				// caller nothing was read.
				value = global::System.Guid.Empty;
				return false;
			}
		}

		protected override bool TrySetValue(global::Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, global::System.Guid value)
		{
			global::Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(global::Torverex.Devices.Description.SymplBusInterface.Type);

			if (busInterface != null) {
				busInterface.SetAttributeValue(global::Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(global::System.Guid value)
		{
			// Comparing against Guid.Empty, the same value TryGetDefaultValue supplies, keeps the
			// default and the empty test in agreement.
			global::System.Guid empty = global::System.Guid.Empty;
			return empty.Equals(value);
		}

		protected override bool IsSupportedDeviceType(global::Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType deviceType)
		{
			return global::Torverex.Devices.Interfaces.Protocols.ENet.Topology.SymplNodeTypes.IsSupportedType(deviceType);
		}
	}
}
