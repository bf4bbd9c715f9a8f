using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using Torverex.Base.Timing;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using ITimer = Torverex.Base.Timing.ITimer;

namespace Torverex.Devices.ENet.Management
{
	/// <summary>
	/// Remote representation of a ENet device on the network.
	/// </summary>
	public sealed class RemoteENet2DeviceSympl : RemoteENet2Device, IRemoteENet2DeviceSympl
	{
		/// <summary>
		/// Counts 1000 ms send timer ticks. While connected, a keep-alive goes out once this
		/// expires, which is about every five to six seconds.
		/// </summary>
		private readonly SimpleTimeout _aliveTimeout = new SimpleTimeout(5);
		private readonly object _aliveAccess = new object();
		private readonly ENet2DeviceConfigurationSympl _deviceConfig;
		/// <summary>
		/// Cryptographic source for connect challenges and initial sequence numbers.
		/// </summary>
		private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
		private readonly ITimer _sendTimer;
		private bool _deviceNotifications;
		private int _deviceNotificationCounter;

		/// <summary>
		/// Derived from our own connect challenge and used to check the session keys on incoming
		/// messages.
		/// </summary>
		private uint _sequenceKey;
		/// <summary>
		/// Derived from the device's connection answer and used to stamp the session keys on
		/// outgoing messages.
		/// </summary>
		private uint _connectSecret;
		private uint _remoteDeviceId;
		private uint _sequenceNumber;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteENet2DeviceSympl"/> class.
		/// </summary>
		/// <param name="discoveryDevice">Discovery device that processes ENet Pro messages.</param>
		/// <param name="deviceInfo">Initial device info data.</param>
		internal RemoteENet2DeviceSympl(LocalENet2Device discoveryDevice, ENetDeviceInfoECube deviceInfo)
			: base(discoveryDevice, deviceInfo, ENet2DeviceConfigurationSympl.Create(deviceInfo))
		{
			if (discoveryDevice == null)
			{
				throw new ArgumentNullException(nameof(discoveryDevice));
			}

			if (deviceInfo == null)
			{
				throw new ArgumentNullException(nameof(deviceInfo));
			}

			this.SymplHardwareType = deviceInfo.SymplHardwareType;
			this.HardwareUniqueId = deviceInfo.HardwareUniqueId;

			this._deviceConfig = (ENet2DeviceConfigurationSympl)this.DeviceConfiguration;
			// Replies go to the sender IP at the port the device asks answers to be sent to. This
			// endpoint is rebuilt on every device info.
			this._receiverEndPoint = new IPEndPoint(deviceInfo.AddressIpSender.ManagedAddress, deviceInfo.AnswerToSocketPort);

			this.Name = this._deviceConfig.GetPropertyValue(_deviceConfig.NameProperty);
			this.IpAddress = this._deviceConfig.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);

			// Timer implementation is chosen per platform. Both implementations are used through
			// ITimer with the same period and tick.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				this._sendTimer = new MonoTimer();
			}
			else
			{
				this._sendTimer = new ThreadingTimer();
			}

			this._sendTimer.Period = 1000;
			this._sendTimer.Tick += this.SendTimerTick;
			// The timer runs from construction, but a tick does nothing unless the state is
			// Connected.
			this._sendTimer.Start();
			this._deviceConfig.Changed += this.OnDeviceConfigurationChanged;
		}

		/// <summary>
		/// Dispose the device.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			// The base dispose runs first, so the shared dispatcher no longer sees this device
			// when the timer is released.
			if (this._sendTimer is IDisposable timer)
			{
				timer.Dispose();
			}
		}

		/// <summary>
		/// Gets the sympholight hardware type.
		/// </summary>
		public SymplHardwareType SymplHardwareType { get; }

		/// <summary>
		/// Gets the hardware unique id.
		/// </summary>
		public Guid HardwareUniqueId { get; }

		/// <summary>
		/// Gets the ENet2 sequence number.
		/// </summary>
		public uint SequenceNumber
		{
			get => this._sequenceNumber;
			private set => this._sequenceNumber = value;
		}

		/// <summary>
		/// Gets the remote device id.
		/// </summary>
		/// <value>The remote device id.</value>
		public uint RemoteDeviceId
		{
			get => this._remoteDeviceId;
			private set => this._remoteDeviceId = value;
		}

		internal bool SendSecureMessage(ENetECube message, IPEndPoint toEndpoint = null)
		{
			lock (this._stateAccess)
			{
				// Outside the Connected state nothing is sent, false is returned and the sequence
				// number does not advance.
				if (this._currentState == RemoteENet2DeviceState.Connected)
				{
					this.PrepareMessage(message);
					// The sender id is set after PrepareMessage, so the session key covers only
					// the sequence number and the connect secret.
					message.DeviceIdSender = this.RemoteDeviceId;
					return this.SendMessage(message, toEndpoint);
				}

				return false;
			}
		}

		internal bool ScheduleMessage(ENetECube message, long earliest, long deadline, IPEndPoint toEndpoint = null)
		{
			lock (this._stateAccess)
			{
				if (this._currentState == RemoteENet2DeviceState.Connected)
				{
					this.PrepareMessage(message);
					message.DeviceIdSender = this.RemoteDeviceId;

					// True means the message was queued on the port, not that it was delivered.
					this.ScheduleOnPort(message, earliest, deadline, toEndpoint);
					return true;
				}

				return false;
			}
		}

		// IENet2DeviceSympl -->
		/// <summary>
		/// Enables event notifications from Sympholight Device.
		/// </summary>
		/// <param name="enable">If the device should issue notification event.</param>
		public override void SetEnableDeviceNotification(bool enable)
		{
			// Nothing is sent when the flag is unchanged. Resetting the counter delays the next
			// refresh by a full 20 device info messages.
			if (this._deviceNotifications != enable)
			{
				this._deviceNotifications = enable;
				this._deviceNotificationCounter = 0;

				// 0xFFFF enables notifications and 0 disables them. This goes through plain
				// SendMessage, so it is sent in any connection state.
				this.SendMessage(ENet2MessageCreator.SetNotification(this.DiscoveryDevice, this, enable ? 0xFFFF : (uint)0), null);
			}
		}

		/// <summary>
		/// Resets the device.
		/// </summary>
		/// <returns> True if successful, false if failed.</returns>
		public override bool ResetDevice()
		{
			return this.SendSecureMessage(ENet2MessageCreator.RemoteReset(), null);
		}

		/// <summary>
		/// Sets the devices runlevel.
		/// </summary>
		/// <param name="runlevel">The new runlevel.</param>
		/// <returns> True if successful, false if failed.</returns>
		public override bool SetRunlevel(ENetRunlevel runlevel)
		{
			// Only the application and boot loader runlevels map to messages; any other runlevel
			// returns false without sending.
			switch (runlevel)
			{
				case ENetRunlevel.Application:
					return this.SendSecureMessage(ENet2MessageCreator.ChangeRunlevelApp());
				case ENetRunlevel.Bootloader:
					return this.SendSecureMessage(ENet2MessageCreator.ChangeRunlevelIdle());
			}

			return false;
		}
		// <-- IENet2DeviceSympl

		/// <summary>
		/// Disconnects from the device.
		/// </summary>
		protected override void Disconnect()
		{
			RemoteENet2DeviceState currentStateClone;
			lock (this._stateAccess)
			{
				// The old state is captured under the lock so the event can be raised after the
				// lock is released.
				currentStateClone = this._currentState;
				switch (this._currentState)
				{
					case RemoteENet2DeviceState.Connecting:

						this.DisableTimeout();
						break;
					case RemoteENet2DeviceState.WaitChallenge:
						this.DisableTimeout();
						break;
					case RemoteENet2DeviceState.Connected:
						this._sendTimer.Stop();
						// This still sends because the state changes to Disconnected only after
						// the switch.
						this.SendSecureMessage(ENet2MessageCreator.Disconnect(this.DiscoveryDevice, this));
						break;
				}

				this._currentState = RemoteENet2DeviceState.Disconnected;
			}

			if (currentStateClone == RemoteENet2DeviceState.Connected)
			{
				// The event is raised only when an established connection ends, never for an
				// aborted handshake.
				this.OnIsConnectedChanged(new ValueChangedEventArgs<bool>(true, false));
			}
		}

		/// <summary>
		/// Checks if the given <see cref="ENetDeviceInfo"/> message is targeted at this remote device.
		/// </summary>
		/// <param name="message">Message to check.</param>
		/// <returns><c>True</c> if the message can be routed to this device, otherwise <c>false</c>.</returns>
		public override bool IsTargetOf(ENetDeviceInfo message)
		{
			// Identity is the hardware unique id, so a device that changes IP or MAC still
			// matches.
			return message is ENetDeviceInfoECube symplMessage && symplMessage.HardwareUniqueId.Equals(this.HardwareUniqueId);
		}

		/// <summary>
		/// Handle an incoming <see cref="IENet2Message"/>.
		/// </summary>
		/// <param name="msg">Message to handle.</param>
		public override void HandleENet2Message(IENet2Message msg)
		{
			// Order matters: button events first, then device info, which may start a handshake,
			// then the state machine below.
			this.HandleENet2HardwareMessage(msg);
			this.HandleMessage(msg);

			var messageReceived = false;
			var connected = false;
			lock (this._stateAccess)
			{
				switch (this._currentState)
				{
					case RemoteENet2DeviceState.Connecting:
						if (msg is ENetECubeConnectionAnswer answer)
						{
							// Received a message indicating that the device wants to connect.
							// This means we can now reply with a message that we actually want to connect.
							// All other message do not matter at this point.

							this.DisableTimeout();
							// Stored before verification; a failed check drops the state back to
							// Disconnected.
							this.RemoteDeviceId = answer.DeviceId;

							var clientChallengeKey = new AesKeyParameters
													 {
														 Key = this.DiscoveryDevice.SessionPrivateKey,
														 Iv = this.DiscoveryDevice.SessionPublicKey
													 };

							if (!this.VerifyMessage(answer))
							{
								this._currentState = RemoteENet2DeviceState.Disconnected;
								break;
							}

							// The secret comes from the device's answer. PrepareMessage uses it
							// for every outgoing session key from now on.
							this._connectSecret = AgiosElias.SessionSecret(ref clientChallengeKey, answer.SecretAnswer);
							// Random start in 0..2^31-1. The next message uses this value + 1.
							this.SequenceNumber = (uint)this.NextRandom();

							var request = ENet2MessageCreator.NewConnectionRequest(
								this.DiscoveryDevice,
								this,
								30000u,
								ENetSessionMode.Encrypted);

							this.PrepareMessage(request);
							this.SendMessage(request, null);

							// If the connection secret does not arrive within 2000 ms,
							// HandleTimeout fires.
							this.SetTimeout(2000);

							this._currentState = RemoteENet2DeviceState.WaitChallenge;
						}

						break;

					case RemoteENet2DeviceState.WaitChallenge:

						if (msg is ENetECubeConnectionSecret finalAnswer)
						{
							this.DisableTimeout();
							if (this.VerifyMessage(finalAnswer))
							{
								// Now we are finally connected :)
								this._aliveTimeout.Reset();
								// Restarted because a connection dropped by a foreign-host device
								// info stops the timer.
								this._sendTimer.Start();
								this._currentState = RemoteENet2DeviceState.Connected;
								connected = true;
							}
							else
							{
								this._currentState = RemoteENet2DeviceState.Disconnected;
							}
						}

						break;
					case RemoteENet2DeviceState.Connected:
						var eMsg = msg as ENetECube;
						// Messages that are not ENetECube pass without a check; ENetECube messages
						// must carry a valid session key to be forwarded.
						if (msg != null && (eMsg == null || this.VerifyMessage(eMsg)))
						{
							messageReceived = true;
						}

						break;
				}
			}

			// Events are raised outside _stateAccess so handlers never run while the state lock is
			// held.
			if (connected)
			{
				// We are now finally connected...
				this.OnIsConnectedChanged(new ValueChangedEventArgs<bool>(false, true));
			}

			if (messageReceived)
			{
				this.FireENet2MessageReceived(msg);
			}
		}

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name="msg">The message.</param>
		/// <param name="earliest">The timestamp earliest used to delay sending of packets.</param>
		/// <param name="deadline">The discard deadline after which the packet is discarded.</param>
		/// <param name="toEndpoint">The optional endpoint to send the message.</param>
		private void ScheduleOnPort(IENet2Message msg, long earliest, long deadline, IPEndPoint toEndpoint = null)
		{
			this.DiscoveryDevice.Port.ScheduleMessage(
				msg,
				earliest,
				deadline,
				toEndpoint ?? this._receiverEndPoint,
				0,
				0,
				1,
				false);
		}

		/// <summary>
		/// Prepares the message with the correct session key and sequence number.
		/// </summary>
		/// <param name="msg">The msg.</param>
		private void PrepareMessage(ENetECube msg)
		{
			if (msg != null)
			{
				// Pre-increment: with a start of 100, the first message carries 101. A uint wraps
				// to 0 after 0xFFFFFFFF.
				msg.SequenceNumber = ++this.SequenceNumber;
				msg.SessionKey = AgiosElias.CreateSessionKey(msg.SequenceNumber, this._connectSecret);
			}
		}

		private bool VerifyMessage(ENetECube msg)
		{
			return msg.SessionKey == AgiosElias.CreateSessionKey(msg.SequenceNumber, this._sequenceKey);
		}

		/// <summary>
		/// Returns a non-negative random integer from a cryptographic random source.
		/// </summary>
		/// <returns>A non-negative random integer.</returns>
		private int NextRandom()
		{
			var buffer = new byte[4];
			this._random.GetBytes(buffer);
			// Clearing the top bit keeps the result non-negative; 0xFFFFFFFF becomes 0x7FFFFFFF.
			return (int)(BitConverter.ToUInt32(buffer, 0) & 0x7FFFFFFF);
		}

		/// <summary>
		/// Handles the hardware message.
		/// </summary>
		/// <param name="msg">The message.</param>
		private void HandleHardwareMessage(ENetDeviceInfoECube msg)
		{
			// Refreshed on each device info, so replies follow a device whose address or answer
			// port changed.
			this._receiverEndPoint = new IPEndPoint(msg.AddressIpSender.ManagedAddress, msg.AnswerToSocketPort);
			var oldIpAddress = this._deviceConfig.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;

			this._deviceConfig.Initialize(msg);

			var newIpAddress = this._deviceConfig.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;

			// Static Equals also handles a null address on either side.
			if (!Equals(oldIpAddress, newIpAddress))
			{
				this.FireDeviceConnectedToChanged(new ENetDeviceConnectedToChangedEventArgs(oldIpAddress, newIpAddress, this.Mac));
			}
		}

		/// <summary>
		/// Handles the pro device info message.
		/// </summary>
		/// <param name="msg">The message.</param>
		private void HandleProMessage(ENetDeviceInfoSymplPro msg)
		{
			(this._deviceConfig as ENet2DeviceConfigurationSymplPro)?.Initialize(msg);
		}

		/// <summary>
		/// Periodically renews the device notification request while notifications are enabled.
		/// </summary>
		private void RefreshDeviceNotification()
		{
			if (this._deviceNotifications)
			{
				this._deviceNotificationCounter++;
				// While notifications are on, every 20th device info re-sends the enable request.
				if (this._deviceNotificationCounter >= 20)
				{
					this._deviceNotificationCounter = 0;
					this.SendMessage(ENet2MessageCreator.SetNotification(this.DiscoveryDevice, this, 0xFFFF), null);
				}
			}
		}

		/// <summary>
		/// Handles device info messages and starts or drops the connection.
		/// </summary>
		/// <param name="msg">ENet2 message to handle.</param>
		private void HandleMessage(IENet2Message msg)
		{
			var disconnected = false;
			if (msg is ENetDeviceInfoECube deviceInfo)
			{
				this.HandleHardwareMessage(deviceInfo);
				this.RefreshDeviceNotification();
				this.ResetKeepAlive();

				if (this.KeepConnected && !this.IsMuted)
				{
					var state = this._currentState;
					if (state != RemoteENet2DeviceState.Disconnected)
					{
						// If the device reports being connected to a MAC other than our port, only
						// the local state is dropped; no disconnect message is sent.
						if (state == RemoteENet2DeviceState.Connected && !deviceInfo.AddressMacConnectedTo.PhysicalAddress.Equals(this.DiscoveryDevice.Port.PhysicalAddress))
						{
							this._sendTimer.Stop();
							this._currentState = RemoteENet2DeviceState.Disconnected;
							disconnected = true;
						}
					}
					else if (this.CanUseIp)
					{
						// Session values are cleared so nothing from an earlier session carries
						// into the new handshake.
						this.RemoteDeviceId = 0;
						this.SequenceNumber = 0;
						this._sequenceKey = 0;

						var keyParameters = new AesKeyParameters
											{
												Key = this.DiscoveryDevice.SessionPrivateKey,
												Iv = this.DiscoveryDevice.SessionPublicKey
											};

						uint ipAddress = this._deviceConfig.CurrentDeviceInfoMessage.AddressIpSender.Address;
						uint challenge = (uint)this.NextRandom();
						// _sequenceKey is derived from our challenge, and the answer and later
						// messages are checked against it.
						this._sequenceKey = AgiosElias.SessionSecret(ref keyParameters, challenge);

						this.SendMessage(
							ENet2MessageCreator.ConnectRequest(this.DiscoveryDevice, keyParameters, ipAddress, challenge, ENetSessionMode.Encrypted, this.DiscoveryDevice.Type),
							null);

						this._currentState = RemoteENet2DeviceState.Connecting;
						// If the connection answer does not arrive within 2000 ms, HandleTimeout
						// fires.
						this.SetTimeout(2000);
					}
				}
			}

			// This is checked independently, so a message of both types updates both the hardware
			// and the pro configuration.
			if (msg is ENetDeviceInfoSymplPro proInfo)
			{
				this.HandleProMessage(proInfo);
			}

			if (disconnected)
			{
				this.OnIsConnectedChanged(new ValueChangedEventArgs<bool>(true, false));
			}
		}

		/// <summary>
		/// Handles sympholight specific messages.
		/// </summary>
		/// <param name="msg">ENet2 message to handle.</param>
		private void HandleENet2HardwareMessage(IENet2Message msg)
		{
			switch (msg)
			{
				case ENetECubeConnectionSelect _:
					this.FireNotificationButtonPressed();
					break;
			}
		}

		/// <summary>
		/// Send a keep-alive message to this device.
		/// </summary>
		private void SendTimerTick(object sender, EventArgs e)
		{
			// TryEnter skips a tick that overlaps one still running instead of queueing behind it.
			if (Monitor.TryEnter(this._aliveAccess))
			{
				lock (this._stateAccess)
				{
					if (this._currentState == RemoteENet2DeviceState.Connected)
					{
						lock (this._aliveTimeout)
						{
							if (this._aliveTimeout.IsExpired)
							{
								this.SendSecureMessage(ENet2MessageCreator.SendAlive(this.DiscoveryDevice, this));
								this._aliveTimeout.Reset();
							}
							else
							{
								this._aliveTimeout.Decrement();
							}
						}
					}
				}

				Monitor.Exit(this._aliveAccess);
			}
		}

		/// <summary>
		/// Updates name and ip-address after the device configuration has changed.
		/// </summary>
		private void OnDeviceConfigurationChanged(object sender, EventArgs e)
		{
			// Kept in sync with the configuration; the constructor sets the same two values once.
			this.Name = this._deviceConfig.GetPropertyValue(_deviceConfig.NameProperty);
			this.IpAddress = this._deviceConfig.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
		}
	}
}
