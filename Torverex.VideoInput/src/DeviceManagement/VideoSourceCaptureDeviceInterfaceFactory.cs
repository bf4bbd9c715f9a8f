/*
 * Builds the functional interface for a system device from the kind of its live device. A capture
 * live device gets a capture-device interface, but only when the system device's type is the
 * mapping's capture-device type. Other live devices, or a type mismatch, yield null.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.DeviceManagement.Types;

namespace Torverex.VideoInput.DeviceManagement
{
	internal sealed class VideoSourceCaptureDeviceInterfaceFactory : IFunctionalInterfaceFactory<IVideoSourceInterface>
	{
		#region Fields
		private readonly VideoSourceInterfaceTypes _systemDeviceTypeMapping;
		private readonly IVideoSourceCaptureDeviceBusInterface _captureDeviceInterfaceType;
		private readonly IVideoSourceNetworkStreamBusInterface _networkStreamInterfaceType;
		#endregion

		public VideoSourceCaptureDeviceInterfaceFactory(VideoSourceInterfaceTypes systemDeviceTypeMapping, IVideoSourceCaptureDeviceBusInterface captureDeviceInterfaceType, IVideoSourceNetworkStreamBusInterface networkStreamInterfaceType)
		{
			if (systemDeviceTypeMapping == null)
				throw new ArgumentNullException("systemDeviceTypeMapping");
			if (captureDeviceInterfaceType == null)
				throw new ArgumentNullException("captureDeviceInterfaceType");
			if (networkStreamInterfaceType == null)
				throw new ArgumentNullException("networkStreamInterfaceType");
			_systemDeviceTypeMapping = systemDeviceTypeMapping;
			_captureDeviceInterfaceType = captureDeviceInterfaceType;
			_networkStreamInterfaceType = networkStreamInterfaceType;
		}

		#region IFunctionalInterfaceFactory members
		public IVideoSourceInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			if (liveDevice is ILiveVideoSourceCaptureDeviceInterface)
			{
				// Type is compared with ==, so a capture live device on a system device of another
				// type falls through to null.
				if (systemDevice.Type == _systemDeviceTypeMapping.CaptureDeviceInterfaceType)
					return new VideoSourceCaptureDeviceInterface(_captureDeviceInterfaceType, systemDevice, liveDevice);
			}
			else if (liveDevice is ILiveVideoSourceNetworkStreamInterface)
			{
				throw new NotImplementedException("VideoSourceNetworkStreamInterface");
			}
			// Null means no functional interface is made for this device.
			return null;
		}
		#endregion
	}
}
