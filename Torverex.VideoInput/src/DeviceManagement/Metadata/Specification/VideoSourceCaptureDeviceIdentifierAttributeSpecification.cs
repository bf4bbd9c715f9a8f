/*
 * Exposes the identifier string of a device's capture-device bus interface as a system-model
 * attribute of type string. Each override first finds the device's sole bus interface of the
 * configured type. If that interface is missing, creation, read and write report failure and the
 * accessor is null. If it is present, every read and write goes through the interface's identifier
 * descriptor. Device-type support is delegated to the shared type mapping.
 */
using System;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using SystemDeviceTypeMapping = Torverex.VideoInput.VideoSourceInterfaceTypes;

namespace Torverex.VideoInput.DeviceManagement.Metadata.Specification
{
	internal sealed class VideoSourceCaptureDeviceIdentifierAttributeSpecification : SystemModelAttributeSpecification<string>
	{
		private readonly VideoSourceCaptureDeviceBusInterface _busInterfaceType;
		private readonly SystemDeviceTypeMapping _deviceTypeMapping;
		public VideoSourceCaptureDeviceIdentifierAttributeSpecification(IMetadataSpecificationNotificationSink metadataSpecificationNotificationSink, ISynchronizationTarget synchronizationTarget, VideoSourceCaptureDeviceBusInterface busInterfaceType, SystemDeviceTypeMapping deviceTypeMapping)
			: base(metadataSpecificationNotificationSink, synchronizationTarget)
		{
			if (busInterfaceType == null)
				throw new ArgumentNullException("captureDeviceInterfaceType");
			if (deviceTypeMapping == null)
				throw new ArgumentNullException("deviceTypeMapping");
			_busInterfaceType = busInterfaceType;
			_deviceTypeMapping = deviceTypeMapping;
		}
		public override bool TryCreateAttribute(ISystemDevice systemDevice, out object attribute)
		{
			// A non-null result means the device carries the interface. The new attribute starts
			// as the empty string, which IsAttributeValueEmpty below counts as having no value
			// yet.
			if (systemDevice.FindSoleInterface(_busInterfaceType.Type) != null) // Present
			{
				attribute = string.Empty;
				return true;
			}
			attribute = null;
			return false;
		}
		/// <summary>
		/// The null-conditional returns null when the device has no such bus interface. Otherwise
		/// the accessor is bound to the same identifier descriptor used by TryGetAttributeValue and
		/// TrySetAttributeValue.
		/// </summary>
		public override IAttributeAccessorBase GetAttributeAccessor(ISystemDevice systemDevice) { return ((IAttributedElement)systemDevice.FindSoleInterface(_busInterfaceType.Type))?.GetAttribute<string>(_busInterfaceType.AttributeIdentifier); }
		protected override bool TryGetAttributeValue(ISystemDevice systemDevice, out string attributeValue)
		{
			IBusInterface busInterface = systemDevice.FindSoleInterface(_busInterfaceType.Type);
			if (busInterface != null)
			{
				// Success only means the interface exists; the value read may still be null or
				// empty.
				attributeValue = ((IAttributedElement)busInterface).GetAttributeValue<string>(_busInterfaceType.AttributeIdentifier);
				return true;
			}
			attributeValue = null;
			return false;
		}
		protected override bool TrySetAttributeValue(ISystemDevice systemDevice, string attributeValue)
		{
			IBusInterface busInterface = systemDevice.FindSoleInterface(_busInterfaceType.Type);
			if (busInterface != null)
			{
				((IAttributedElement)busInterface).SetAttributeValue<string>(_busInterfaceType.AttributeIdentifier, attributeValue);
				// Returns true once the value is handed to the interface, whatever the value is,
				// including null.
				return true;
			}
			return false;
		}
		/// <summary>
		/// Both null and "" count as empty, so an attribute just created by TryCreateAttribute
		/// reads as unset.
		/// </summary>
		protected override bool IsAttributeValueEmpty(string attributeValue) { return string.IsNullOrEmpty(attributeValue); }
		protected override bool IsSupportedType(ISystemDeviceType systemDeviceType)
		{
			// The supported device types are decided by the mapping alone; this class adds no rule
			// of its own.
			return _deviceTypeMapping.IsSupportedType(systemDeviceType);
		}
	}
}
