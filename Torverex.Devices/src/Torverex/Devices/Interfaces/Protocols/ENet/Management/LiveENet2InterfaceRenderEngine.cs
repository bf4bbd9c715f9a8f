/*
 * Represents a render engine reached over ENet2 as a live interface, identified by the engine
 * instance id held in its configuration. The configuration object is taken from the remote device
 * once, in the constructor, and both EngineId and Configuration serve it. Availability depends on
 * the current device state. File upload, firmware update and system device assignment are reduced
 * to false, empty values, no-ops or null.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using A;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	using Torverex.Contracts.Internal;
	using Torverex.Contracts.Internal.Devices;
	using Torverex.Devices;
	using Torverex.Devices.Configuration;
	using Torverex.Devices.DeviceManagement;
	using Torverex.Devices.ENet.Management;
	using Torverex.Devices.ENet.Protocol;
	using System;

	public class LiveENet2InterfaceRenderEngine : LiveENetInterface<IEngineInstanceId>, ILiveEngineENetInterface
	{
		private readonly ENet2DeviceConfigurationRenderEngine engConfig;
		private readonly RemoteENet2DeviceRenderEngine runengConfig;

		public LiveENet2InterfaceRenderEngine(IDevicesManager owner, RemoteENet2DeviceRenderEngine device) : base(owner, device, LiveDeviceType.SympholightRenderEngine)
		{
			this.runengConfig = device;
			this.engConfig = this.runengConfig.EngineConfiguration;
		}

		public IEngineInstanceId EngineId
		{
			get
			{
				// Read on every access, so a changed property shows up both here and in
				// RepresentsInternal.
				return this.engConfig.GetPropertyValue<IEngineInstanceId>(ENet2DeviceConfigurationRenderEngine.InstanceIdProperty);
			}
		}

		public IDeviceConfiguration Configuration
		{
			get
			{
				return this.engConfig;
			}
		}

		public override bool IsAvailable
		{
			get
			{
				RemoteENet2Device remoteENet2Device = this.Device as RemoteENet2Device;
				// All three conditions must hold: the device is a RemoteENet2Device, is Available
				// and can use IP.
				return remoteENet2Device != null && remoteENet2Device.Available && remoteENet2Device.CanUseIp;
			}
		}

		public override bool SupportsFileUpload()
		{
			return false;
		}

		public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out VersionNo newerVersion)
		{
			isCriticalUpdate = false;
			newerVersion = VersionNo.Empty;
			return false;
		}

		public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
		{
			return false;
		}

		public override bool RepresentsInternal(RemoteENetDevice device)
		{
			RemoteENet2DeviceRenderEngine remoteENet2DeviceRenderEngine = device as RemoteENet2DeviceRenderEngine;
			// Matches by engine id equality, not by device reference; other device types never
			// match.
			return remoteENet2DeviceRenderEngine != null && remoteENet2DeviceRenderEngine.EngineId.Equals(this.EngineId);
		}

		public override void AssignSystemDevice(ISystemDevice systemDevice)
		{
		}

		public override void RemoveSystemDevice()
		{
		}

		protected override ENetFileTransfer CreateFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, int initialWaitTime)
		{
			return null;
		}

		protected override string GetFirmwarePassword()
		{
			return null;
		}
	}
}
