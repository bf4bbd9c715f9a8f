/*
 * Describes the bus-interface type for video capture devices with two attribute descriptors: an
 * identifier string and a capture format. The capture format defaults to an all-zero format. The
 * descriptors are built once per instance, and the constructor registers both with a bus-interface
 * type made by the supplied factory. The type and descriptors are then exposed for attribute
 * lookups on devices.
 */
using System;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.DeviceManagement.Descriptors;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.Remote;

namespace Torverex.VideoInput.DeviceManagement
{
	internal sealed class VideoSourceCaptureDeviceBusInterface : IVideoSourceCaptureDeviceBusInterface
	{
		#region Static fields
		/// <summary>
		/// Static, so every instance's capture-format descriptor shares this one default object:
		/// zero for the first three values and the default pixel format.
		/// </summary>
		private static readonly Contracts.IVideoCaptureFormat _defaultCaptureFormat = new RemoteVideoCaptureFormat(0U, 0U, 0f, default(VideoPixelFormat));
		#endregion

		private readonly IBusInterfaceType _type;
		/// <summary>
		/// Field initializers run before the constructor body, so these descriptors already exist
		/// when the constructor passes them to the factory.
		/// </summary>
		private readonly IStringAttributeDescriptor _attributeIdentifier = new StringAttributeDescriptor("IdentifierAttribute", Resources.SystemModelAttributeDescripton_VideoCapture_Identifier, null, null);
		private readonly IVideoCaptureFormatAttributeDescriptor _attributeCaptureFormat = new VideoCaptureFormatAttributeDescriptor("CaptureFormatAttribute", Resources.SystemModelAttributeDescripton_VideoCapture_CaptureFormat, _defaultCaptureFormat);
		public VideoSourceCaptureDeviceBusInterface(IBusInterfaceTypeFactory busInterfaceTypeFactory)
		{
			if (busInterfaceTypeFactory == null)
				throw new ArgumentNullException("busInterfaceTypeFactory");
			// The descriptor order in the array is identifier first, then capture format.
			_type = busInterfaceTypeFactory.Create("VideoCaptureBusInterfaceType", new IAttributeDescriptorBase[]
				{
					AttributeIdentifier,
					AttributeCaptureFormat
				}, null);
		}

		#region IVideoSourceCaptureDeviceBusInterface
		public IStringAttributeDescriptor AttributeIdentifier { get { return _attributeIdentifier; } }
		public IVideoCaptureFormatAttributeDescriptor AttributeCaptureFormat { get { return _attributeCaptureFormat; } }
		public IBusInterfaceType Type { get { return _type; } }
		#endregion
	}
}
