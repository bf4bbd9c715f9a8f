/*
 * Accesses the RDM fixture identifier stored on a device's DmxSlaveBusInterface as an
 * RdmIdentifier, supplying the EndpointAttributeAccessor<RdmIdentifier> hooks. Each operation
 * looks up the DMX slave interface with FindSoleInterface. If that interface is absent, get and
 * set report false and there is no default or attribute accessor. RdmIdentifier.Empty is both the
 * default and the only value IsEmptyValue calls empty.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.Devices.Bus.Accessors
{
	internal sealed class RdmFixtureAccessor : EndpointAttributeAccessor<RdmIdentifier>
	{
		public RdmFixtureAccessor(IDevicesManager devicesManager, ISynchronizationTarget synchronizationTarget)
			: base(devicesManager, synchronizationTarget) { }

		public override IAttributeAccessorBase? GetAttributeAccessor(ISystemDevice device)
		{
			return ((IAttributedElement?) device.FindSoleInterface(DmxSlaveBusInterface.Type))?.GetAttribute(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier);
		}

		public override bool TryGetDefaultValue(ISystemDevice device, out object? defaultValue)
		{
			if (device.FindSoleInterface(DmxSlaveBusInterface.Type) != null) {
				defaultValue = RdmIdentifier.Empty;
				return true;
			} else {
				defaultValue = null;
				return false;
			}
		}

		protected override bool TryGetValue(ISystemDevice device, out RdmIdentifier value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(DmxSlaveBusInterface.Type);

			if (busInterface != null) {
				value = busInterface.GetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier);
				return true;
			} else {
				// The empty identifier only fills the out parameter; the false result is the
				// signal.
				value = RdmIdentifier.Empty;
				return false;
			}
		}

		protected override bool TrySetValue(ISystemDevice device, RdmIdentifier value)
		{
			IBusInterface ? busInterface = device.FindSoleInterface(DmxSlaveBusInterface.Type);

			if (busInterface != null) {
				busInterface.SetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier, value);
				return true;
			} else
				return false;
		}

		protected override bool IsEmptyValue(RdmIdentifier value)
		{
			return RdmIdentifier.Empty.Equals(value);
		}

		protected override bool IsSupportedDeviceType(ISystemDeviceType deviceType)
		{
			// Any device type passes this check, so whether a device takes part rests solely on
			// the DmxSlaveBusInterface lookups in the other members.
			return true;
		}
	}
}
