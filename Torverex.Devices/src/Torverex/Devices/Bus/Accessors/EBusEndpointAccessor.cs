/*
 * Maps the ulong value stored under the endpoint attribute of a device's EBus endpoint bus
 * interface onto the EndpointAttributeAccessor<ulong> hooks. Each member first looks up that
 * interface with FindSoleInterface and treats a null result as a device without this attribute. In
 * that case reads and writes report false, no default is offered and the attribute accessor is
 * null. Zero is both the default and the empty value, so a freshly defaulted endpoint counts as
 * unset.
 */
namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class EBusEndpointAccessor : EndpointAttributeAccessor<ulong>
	{
		public EBusEndpointAccessor(Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager devicesManager, Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget)
			: base(devicesManager, synchronizationTarget) { }

		public override Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetAttributeAccessor(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device)
		{
			return ((Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement) device.FindSoleInterface(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.Type))?.GetAttribute(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.AttributeUid);
		}

		public override bool TryGetDefaultValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out object defaultValue)
		{
			if (device.FindSoleInterface(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.Type) != null) {
				// The cast makes the box hold a ulong. A bare 0 would box an Int32, and unboxing
				// that object as ulong would throw InvalidCastException.
				defaultValue = (ulong) 0;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, out ulong value)
		{
			Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.AttributeUid);
				return true;
			} else {
				// Zero only fills the out parameter; callers must rely on the false result.
				value = 0;
				return false;
			}
		}

		protected override bool TrySetValue(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, ulong value)
		{
			Torverex.Devices.Contracts.Internal.Configuration.IBusInterface ? busInterface = device.FindSoleInterface(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.Type);

			if (busInterface != null) {
				busInterface.SetAttributeValue(Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointBusInterface.AttributeUid, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(ulong value)
		{
			return value == 0;
		}

		protected override bool IsSupportedDeviceType(Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType deviceType)
		{
			// Device type filtering is left wholly to EBusEndpointTypes and does not consult the
			// device's interfaces.
			return Torverex.Devices.Interfaces.EBus.Topology.EBusEndpointTypes.IsSupportedType(deviceType);
		}
	}
}
