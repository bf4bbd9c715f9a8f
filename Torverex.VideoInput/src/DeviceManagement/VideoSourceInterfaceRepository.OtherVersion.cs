/*
 * Keeps the video-source functional interfaces on top of the shared repository base. Each
 * interface is enabled when it is added and disabled when it is removed, before the base class
 * handles the event. Attribute changes are handled by the base first. Those owned by a
 * capture-device or network-stream bus interface are then forwarded to the interface registered
 * for that bus interface's device.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.DeviceManagement.Types;

namespace Torverex.VideoInput.DeviceManagement
{
	internal sealed class VideoSourceInterfaceRepository : FunctionalInterfaceRepositoryBase<IVideoSourceInterface>, IVideoSourceInterfaceRepository, IFunctionalInterfaceRepository<IVideoSourceInterface>
	{
		private readonly IVideoSourceCaptureDeviceBusInterface _captureDeviceInterfaceType;
		private readonly IVideoSourceNetworkStreamBusInterface _networkStreamInterfaceType;

		public VideoSourceInterfaceRepository(IVideoSourceCaptureDeviceBusInterface captureDeviceInterfaceType, IVideoSourceNetworkStreamBusInterface networkStreamInterfaceType, ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
			: base(systemModel, devicesManager, functionalInterfaceProvider)
		{
			if (captureDeviceInterfaceType == null)
				throw new ArgumentNullException("captureDeviceInterfaceType");
			if (networkStreamInterfaceType == null)
				throw new ArgumentNullException("networkStreamInterfaceType");
			_captureDeviceInterfaceType = captureDeviceInterfaceType;
			_networkStreamInterfaceType = networkStreamInterfaceType;
		}

		protected override void OnInterfaceAdded(IVideoSourceInterface functionalInterface)
		{
			// Enabling here runs the interface's OnEnabledChanged, such as capture-format
			// reconciliation, before base handling.
			functionalInterface.Enabled = true;
			base.OnInterfaceAdded(functionalInterface);
		}

		protected override void OnInterfaceRemoved(IVideoSourceInterface functionalInterface)
		{
			// Disabled first so the device stops before base handling of the removal.
			functionalInterface.Enabled = false;
			base.OnInterfaceRemoved(functionalInterface);
		}

		protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
		{
			base.OnAttributeChanged(attribute);
			// Only attributes owned by one of the two video bus interface types are routed on; all
			// others stop after base handling.
			if (attribute.Owner.Type == _captureDeviceInterfaceType.Type || attribute.Owner.Type == _networkStreamInterfaceType.Type)
			{
				IBusInterface busInterface = attribute.Owner as IBusInterface;
				if (busInterface != null)
				{
					IVideoSourceInterface videoSourceInterface;
					// The lookup runs under the lock on Interfaces, and UpdateFromBusInterface is
					// called after it is released, so device calls do not hold the lock.
					lock (Interfaces)
					{
						// If no interface is registered for the device, TryGetValue leaves the
						// variable null and the update below is skipped.
						Interfaces.TryGetValue(busInterface.Device, out videoSourceInterface);
					}
					(videoSourceInterface as VideoSourceInterface)?.UpdateFromBusInterface(attribute);
				}
			}
		}
	}
}
