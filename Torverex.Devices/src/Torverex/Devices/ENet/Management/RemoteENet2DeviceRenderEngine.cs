using System;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
	/// <summary>
	/// Remote representation of a ENet device on the network.
	/// </summary>
	public sealed class RemoteENet2DeviceRenderEngine : RemoteENet2Device
	{
		private readonly ENet2DeviceConfigurationRenderEngine _engineConfiguration;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteENet2DeviceRenderEngine"/> class.
		/// </summary>
		/// <param name="localDevice">Discovery device that processes ENet Pro messages.</param>
		/// <param name="deviceInfo">Initial device info data.</param>
		/// <param name="timeToLive">Time to live in seconds.</param>
		public RemoteENet2DeviceRenderEngine(LocalENet2Device localDevice, ENetDeviceInfoSympholightRenderEngine deviceInfo, int timeToLive = 20)
			: base(localDevice, deviceInfo, new ENet2DeviceConfigurationRenderEngine(deviceInfo), timeToLive)
		{
			// The base constructor receives the configuration created above, so this cast always
			// succeeds. It keeps a typed reference to that same object, so updates and property
			// reads need no further casts.
			this._engineConfiguration = (ENet2DeviceConfigurationRenderEngine)base.DeviceConfiguration;
		}

		/// <summary>
		/// Gets the live render engine configuration.
		/// </summary>
		public ENet2DeviceConfigurationRenderEngine EngineConfiguration => this._engineConfiguration;

		/// <summary>
		/// Gets the engine id.
		/// </summary>
		/// <value>Engine id.</value>
		public IEngineInstanceId EngineId => this._engineConfiguration.GetPropertyValue(ENet2DeviceConfigurationRenderEngine.InstanceIdProperty);

		/// <summary>
		/// Dummy implementation.
		/// </summary>
		/// <param name="enable">Dummy parameter.</param>
		public override void SetEnableDeviceNotification(bool enable)
		{
		}

		/// <summary>
		/// Dummy implementation.
		/// </summary>
		/// <returns>Always returns <c>false</c>.</returns>
		public override bool ResetDevice()
		{
			return false;
		}

		/// <summary>
		/// Dummy implementation.
		/// </summary>
		/// <param name="runlevel">Dummy parameter.</param>
		/// <returns>Always returns <c>false</c>.</returns>
		public override bool SetRunlevel(ENetRunlevel runlevel)
		{
			return false;
		}

		/// <summary>
		/// Dummy implementation.
		/// </summary>
		protected override void Disconnect()
		{
		}

		/// <summary>
		/// Checks if the given <see cref="ENetDeviceInfo"/> message is targeted at this remote device.
		/// </summary>
		/// <param name="message">Message to check.</param>
		/// <returns><c>True</c> if the message can be routed to this device, otherwise <c>false</c>.</returns>
		public override bool IsTargetOf(ENetDeviceInfo message)
		{
			// A message is routed here only if both the sender MAC and the device type match. A
			// different device type from the same MAC is not routed to this device.
			return message.AddressMacSender.PhysicalAddress.Equals(this.Mac) && message.DeviceTypeSender == this.DeviceType;
		}

		/// <summary>
		/// Handle an incoming <see cref="IENet2Message"/>.
		/// </summary>
		/// <param name="message">Message to handle.</param>
		public override void HandleENet2Message(IENet2Message message)
		{
			this.HandleMessage(message);
		}

		private void HandleMessage(IENet2Message message)
		{
			// Only render engine device info counts as a sign of life. Every other message type is
			// ignored and does not refresh the liveness counter.
			if (message is ENetDeviceInfoSympholightRenderEngine deviceInfo)
			{
				// Each device info restarts the time-to-live countdown before the configuration is
				// refreshed from the same message.
				this.ResetKeepAlive();
				this._engineConfiguration.Update(deviceInfo);
			}
		}
	}
}
