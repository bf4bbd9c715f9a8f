/*
 * Exposes the IP address of a device's network-stream bus interface as a system-model attribute of
 * type IPAddress. Every override looks up the device's sole bus interface of the configured type
 * and reports failure, or returns a null accessor, when it is absent. Reads and writes go through
 * the interface's IP descriptor. IPAddress.None is the placeholder for "no address", both when an
 * attribute is created and in the empty check. Device-type support is delegated to the shared type
 * mapping.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using SystemDeviceTypeMapping = Torverex.VideoInput.VideoSourceInterfaceTypes;

namespace Torverex.VideoInput.DeviceManagement.Metadata.Specification
{
	internal sealed class VideoSourceNetworkStreamIpAddressAttributeSpecification : SystemModelAttributeSpecification<IPAddress>
	{
		private readonly VideoSourceNetworkStreamBusInterface _busInterfaceType;
		private readonly SystemDeviceTypeMapping _deviceTypeMapping;
		public VideoSourceNetworkStreamIpAddressAttributeSpecification(IMetadataSpecificationNotificationSink metadataSpecificationNotificationSink, ISynchronizationTarget synchronizationTarget, VideoSourceNetworkStreamBusInterface busInterfaceType, SystemDeviceTypeMapping deviceTypeMapping)
			: base(metadataSpecificationNotificationSink, synchronizationTarget)
		{
			if (busInterfaceType == null)
				throw new ArgumentNullException("busInterfaceType");
			if (deviceTypeMapping == null)
				throw new ArgumentNullException("deviceTypeMapping");
			_busInterfaceType = busInterfaceType;
			_deviceTypeMapping = deviceTypeMapping;
		}
		public override bool TryCreateAttribute(ISystemDevice systemDevice, out object attribute)
		{
			if (systemDevice.FindSoleInterface(_busInterfaceType.Type) != null) // Present
			{
				attribute = IPAddress.None;
				return true;
			}
			attribute = null;
			return false;
		}
		/// <summary>
		/// Null when the device lacks the interface; otherwise an accessor on the IP descriptor.
		/// </summary>
		public override IAttributeAccessorBase GetAttributeAccessor(ISystemDevice systemDevice) { return ((IAttributedElement)systemDevice.FindSoleInterface(_busInterfaceType.Type))?.GetAttribute<IPAddress>(_busInterfaceType.AttributeIp); }
		protected override bool TryGetAttributeValue(ISystemDevice systemDevice, out IPAddress attributeValue)
		{
			IBusInterface busInterface = systemDevice.FindSoleInterface(_busInterfaceType.Type);
			if (busInterface != null)
			{
				// Success only reflects that the interface exists; the stored address may still be
				// IPAddress.None.
				attributeValue = ((IAttributedElement)busInterface).GetAttributeValue<IPAddress>(_busInterfaceType.AttributeIp);
				return true;
			}
			attributeValue = null;
			return false;
		}
		protected override bool TrySetAttributeValue(ISystemDevice systemDevice, IPAddress attributeValue)
		{
			IBusInterface busInterface = systemDevice.FindSoleInterface(_busInterfaceType.Type);
			if (busInterface != null)
			{
				((IAttributedElement)busInterface).SetAttributeValue<IPAddress>(_busInterfaceType.AttributeIp, attributeValue);
				return true;
			}
			return false;
		}
		protected override bool IsAttributeValueEmpty(IPAddress attributeValue) { return attributeValue == null || IPAddress.None.Equals(attributeValue); }
		protected override bool IsSupportedType(ISystemDeviceType systemDeviceType)
		{
			// Which device types qualify is left entirely to the mapping.
			return _deviceTypeMapping.IsSupportedType(systemDeviceType);
		}
	}
}
