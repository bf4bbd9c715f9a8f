/*
 * Wraps a render-engine ENet2 device as a live interface identified by its engine instance id
 * rather than a MAC. The constructor caches the device and its engine configuration. EngineId is
 * read from that configuration on each access, and RepresentsInternal matches other render-engine
 * devices by that id. File upload, firmware update, web interface and system-device assignment are
 * disabled: these members return false or null, or do nothing.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.Net
{
	internal sealed class SPY : Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENetInterface<IEngineInstanceId>, ILiveEngineENetInterface
	{
		private readonly ENet2DeviceConfigurationRenderEngine engineConfiguration;

		private readonly RemoteENet2DeviceRenderEngine renderEngineDevice;

		/// <summary>
		/// Read on every access, so a change to the instance id in the configuration takes effect
		/// immediately.
		/// </summary>
		public IEngineInstanceId EngineId => this.engineConfiguration.GetPropertyValue<IEngineInstanceId>(ENet2DeviceConfigurationRenderEngine.InstanceIdProperty);

		public IDeviceConfiguration Configuration => engineConfiguration;

		public override bool IsAvailable
		{
			get
			{
				if (base.Device is RemoteENet2Device remoteENet2Device)
				{
					// Unlike the legacy interface, there is no connected-to address check;
					// availability and IP capability alone decide.
					return remoteENet2Device.Available && remoteENet2Device.CanUseIp;
				}
				return false;
			}
		}

		public override bool HasWebInterface => false;

		public SPY(IDevicesManager devicesManager, RemoteENet2DeviceRenderEngine device)
			: base(devicesManager, device, LiveDeviceType.ENetRenderEngine)
		{
			this.renderEngineDevice = device;
			// Configuration exposes this same engine configuration object.
			engineConfiguration = this.renderEngineDevice.EngineConfiguration;
		}

		public override bool SupportsFileUpload()
		{
			return false;
		}

		public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion)
		{
			isCriticalUpdate = false;
			newerVersion = VersionNo.Empty;
			return false;
		}

		public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
		{
			return false;
		}

		public override bool RepresentsInternal(IRemoteENetDevice device)
		{
			// Devices of any other type never match, even with an equal MAC.
			if (device is RemoteENet2DeviceRenderEngine remoteENet2DeviceRenderEngine)
			{
				return remoteENet2DeviceRenderEngine.EngineId.Equals(this.EngineId);
			}
			return false;
		}

		public override void AssignSystemDevice(ISystemDevice systemDevice)
		{
		}

		public override void RemoveSystemDevice()
		{
		}

		protected override ENetFileTransfer F(object token, string name, string path, ENetRunlevel runlevel, bool compress, byte[] data, int size)
		{
			return null;
		}

		protected override string N()
		{
			return null;
		}
	}
}
