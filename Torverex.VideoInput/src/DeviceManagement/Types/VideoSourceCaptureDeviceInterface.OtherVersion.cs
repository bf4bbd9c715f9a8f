/*
 * Wraps a remote capture device as a video-source functional interface. Capture-format reads and
 * writes are forwarded to the remote device, and a failed write is logged instead of thrown.
 * Changes to the bus interface's capture-format attribute are pushed to the device through
 * UpdateFromBusInterface. When the interface is enabled, the stored capture-format attribute is
 * checked. A valid value is applied to the device. An invalid one is replaced in the attribute by
 * the closest supported format the matcher finds.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using VideoCaptureDeviceBusInterfaceType = Torverex.VideoInput.Contracts.DeviceManagement.IVideoSourceCaptureDeviceBusInterface;

namespace Torverex.VideoInput.DeviceManagement.Types
{
	internal sealed class VideoSourceCaptureDeviceInterface : VideoSourceInterface, IVideoSourceCaptureDeviceInterface
	{
		private readonly VideoCaptureDeviceBusInterfaceType _busInterfaceType;
		private readonly IRemoteVideoSourceCaptureDevice _remoteCaptureDevice;
		public VideoSourceCaptureDeviceInterface(VideoCaptureDeviceBusInterfaceType busInterfaceType, ISystemDevice systemDevice, ILiveDevice liveDevice)
			: base(systemDevice, liveDevice)
		{
			_busInterfaceType = busInterfaceType;
			// The base constructor has already rejected a missing remote device. This cast throws
			// InvalidCastException if that device is not a capture device.
			_remoteCaptureDevice = (IRemoteVideoSourceCaptureDevice)_remoteDevice;
		}

		#region IVideoSourceCaptureDeviceInterface members
		public System.Collections.ObjectModel.ReadOnlyCollection<IVideoCaptureFormat> SupportedCaptureFormats { get { return _remoteCaptureDevice.SupportedCaptureFormats; } }

		public IVideoCaptureFormat CaptureFormat
		{
			get { return _remoteCaptureDevice.CaptureFormat; }
			set
			{
				// Exceptions from the remote device are logged and swallowed, so callers never see
				// a failed write; the device may keep its previous format.
				try { _remoteCaptureDevice.CaptureFormat = value; } catch (Exception e) { _logger.Error(e.Message, e); }
			}
		}
		public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
		{
			// Descriptors are compared by reference against the instance owned by this interface's
			// bus type. Any other attribute is ignored.
			if (attribute.Descriptor == _busInterfaceType.AttributeCaptureFormat)
				CaptureFormat = ((IAttributeAccessor<IVideoCaptureFormat>)attribute).Value;
		}
		#endregion

		/// <summary>
		/// Only enabling triggers reconciliation; disabling does nothing here.
		/// </summary>
		protected override void OnEnabledChanged(bool newEnabledState) { if (newEnabledState) makeVideoCaptureValuesValid(); }

		/// <summary>
		/// Does nothing when the device has no capture bus interface.
		/// </summary>
		private void makeVideoCaptureValuesValid()
		{
			IBusInterface busInterface = Device.FindSoleInterface(_busInterfaceType.Type);
			if (busInterface != null)
			{
				var captureFormatValue = ((IAttributedElement)busInterface).GetAttributeValue<IVideoCaptureFormat>(_busInterfaceType.AttributeCaptureFormat); // Returns default value if empty
				if (!captureFormatValue.IsValid)
				{
					// Asks the matcher for the supported format closest to the fixed targets 1920,
					// 1080 and 30f.
					var newCaptureFormat = VideoCaptureFormatMatcher.FindClosestMatch(_remoteCaptureDevice.SupportedCaptureFormats, 1920, 1080, 30f);
					// When there is no valid match, the invalid stored value is left as is.
					if (newCaptureFormat != null && newCaptureFormat.IsValid)
						((IAttributedElement)busInterface).SetAttributeValue<IVideoCaptureFormat>(_busInterfaceType.AttributeCaptureFormat, newCaptureFormat);
				}
				else
				{
					// A valid stored format goes through the logging setter, so a device failure
					// is logged, not thrown.
					CaptureFormat = captureFormatValue;
				}
			}
		}
	}
}
