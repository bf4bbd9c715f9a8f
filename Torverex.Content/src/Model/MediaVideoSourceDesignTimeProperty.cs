/*
 * Design-time property holding a video source descriptor, which it clears when the matching device
 * disappears from the system model. The constructor subscribes to DeviceDeleted and Cleared, and
 * Dispose removes both handlers. Each deleted device of a supported type is checked by
 * IsConfiguredCaptureSource. That method reads the device's capture bus identifier or, failing
 * that, its network stream IP, and compares it without regard to case with the held descriptor's
 * Identifier.
 */
using System;
using Torverex.Base.Data.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Content.MediaLibrary;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;

namespace Torverex.Content.Model
{
	#region MediaVideoSourceDesignTimeProperty
  internal sealed class MediaVideoSourceDesignTimeProperty : DesignTimeProperty<IVideoSourceDescriptor>
	{
		#region MediaVideoSourceDesignTimeProperty-Public constructors
		public MediaVideoSourceDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description, IVideoSourceInterfaceTypes videoSourceInterfaceTypes, ISystemModel systemModel)
				: base(owner, description, description.InitialValue)
		{
			// The base constructor runs before these checks. A null argument throws before any
			// event handler is attached.
			if (videoSourceInterfaceTypes == null)
			{
				throw new ArgumentNullException("videoSourceInterfaceTypes");
			}
			if (systemModel == null)
			{
				throw new ArgumentNullException("systemModel");
			}

			_videoSourceInterfaceTypes = videoSourceInterfaceTypes;
			_systemModel = systemModel;
			_systemModel.DeviceDeleted += HandleSystemModelDeviceDeleted;
			_systemModel.Cleared += HandleSystemModelCleared;
		}
		#endregion
		#region MediaVideoSourceDesignTimeProperty-Private fields
    private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;
		private readonly ISystemModel _systemModel;
		#endregion
		#region MediaVideoSourceDesignTimeProperty-Protected methods
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				_systemModel.DeviceDeleted -= HandleSystemModelDeviceDeleted;
				_systemModel.Cleared -= HandleSystemModelCleared;
			}
		}
		#endregion
		#region MediaVideoSourceDesignTimeProperty-Private methods
		private void HandleSystemModelCleared(object sender, EventArgs e)
		{
			// Clearing the whole model drops the value, whichever device it named.
			Value = null;
		}

		private void HandleSystemModelDeviceDeleted(object sender, SystemDeviceEventArgs e)
		{
			foreach (var device in e.Devices)
			{
				// Devices of unsupported types are skipped without checking their interfaces.
				if (!_videoSourceInterfaceTypes.IsSupportedType(device.Type))
				{
					continue;
				}

			  // When no descriptor is held, null is passed as the identifier, and the check then
			  // returns false.
			  if (IsConfiguredCaptureSource(device, Value?.Identifier))
			  {
			    Value = null;
			  }
			}
		}
    #endregion

    private bool IsConfiguredCaptureSource(ISystemDevice systemDevice, string identifier)
    {
      if (string.IsNullOrEmpty(identifier))
      {
        return false;
      }

      string sourceIdentifier = null;

      // The capture bus interface takes priority. The network stream interface is consulted only
      // when the device has no capture bus interface.
      var captureDeviceBusInterface = systemDevice.FindSoleInterface(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.Type);
      if (captureDeviceBusInterface != null)
      {
        sourceIdentifier = captureDeviceBusInterface.GetAttributeValue(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.AttributeIdentifier);
      }
      else
      {
        var networkStreamBusInterface = systemDevice.FindSoleInterface(_videoSourceInterfaceTypes.NetworkStreamBusInterface.Type);
        if (networkStreamBusInterface != null)
        {
          sourceIdentifier = networkStreamBusInterface.GetAttributeValue(_videoSourceInterfaceTypes.NetworkStreamBusInterface.AttributeIp).ToString();
        }
      }

      // For example, a held identifier "ABC" matches a device that reports "abc". A device with
      // neither interface leaves sourceIdentifier null and never matches.
      return !string.IsNullOrEmpty(sourceIdentifier) && identifier.Equals(sourceIdentifier, StringComparison.OrdinalIgnoreCase);
    }
	}
	#endregion
}
