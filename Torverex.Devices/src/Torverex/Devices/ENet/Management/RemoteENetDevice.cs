using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Base.Timing;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using ITimer = Torverex.Base.Timing.ITimer;

namespace Torverex.Devices.ENet.Management
{
	/// <summary>
	/// Abstract representation of a ENet device on the network.
	/// </summary>
	public abstract class RemoteENetDevice : IDisposable, IRemoteENetDevice
	{
		private static int remoteDeviceCount;
		/// <summary>
		/// Registry walked by the shared dispatcher; every change to it happens under ClassGuard.
		/// </summary>
		private static readonly List<RemoteENetDevice> AllDevices = new List<RemoteENetDevice>();
		private static readonly object ClassGuard = new object();

		/// <summary>
		/// The time interval (in ms) in which the <see cref="HandleTimeout"/>
		/// method should be called.
		/// </summary>
		private const long ProcessingInterval = 50;

		/// <summary>
		/// One timer, ticking every 50 ms, drives the timeouts of all devices.
		/// </summary>
		private static readonly ITimer ProcessingelTimer;

		private readonly SimpleTimeout _aliveTimeout;
		/// <summary>
		/// long.MaxValue means no timeout is pending.
		/// </summary>
		private long _eventTimeOut = long.MaxValue;
		/// <summary>
		/// Virtual clock advanced by 50 on each dispatcher tick, not wall time. Timeouts are
		/// measured against it.
		/// </summary>
		private static long _lastCallTime;
		private IPAddress _ipAddress;
		private readonly PhysicalAddress _mac;
		private readonly ILocalENet2Device _discoveryDevice;
		private readonly ENetDeviceType _type;
		private string _name;

		/// <summary>
		/// Occurs when the connected-state of the device has changed.
		/// </summary>
		private EventHandler<ValueChangedEventArgs<bool>> isConnectedChanged;

		private EventHandler notificationButtonPressed;

		/// <summary>
		/// Occurs when the connected-state is changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged
		{
			// Lock-free subscription. The compare-exchange loop retries until no other thread
			// changed the delegate in between.
			add
			{
				EventHandler<ValueChangedEventArgs<bool>> handler = this.isConnectedChanged;
				EventHandler<ValueChangedEventArgs<bool>> prevHandler;

				do
				{
					prevHandler = handler;
					var newHandler = (EventHandler<ValueChangedEventArgs<bool>>)Delegate.Combine(prevHandler, value);
					handler = Interlocked.CompareExchange(ref this.isConnectedChanged, newHandler, prevHandler);
				}
				while (handler != prevHandler);
			}

			remove
			{
				EventHandler<ValueChangedEventArgs<bool>> handler = this.isConnectedChanged;
				EventHandler<ValueChangedEventArgs<bool>> prevHandler;

				do
				{
					prevHandler = handler;
					var newHandler = (EventHandler<ValueChangedEventArgs<bool>>)Delegate.Remove(prevHandler, value);
					handler = Interlocked.CompareExchange(ref this.isConnectedChanged, newHandler, prevHandler);
				}
				while (handler != prevHandler);
			}
		}

		/// <summary>
		/// Occurs when the button on the device was pressed.
		/// </summary>
		public event EventHandler NotificationButtonPressed
		{
			add
			{
				EventHandler handler = this.notificationButtonPressed;
				EventHandler prevHandler;

				do
				{
					prevHandler = handler;
					var newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = Interlocked.CompareExchange(ref this.notificationButtonPressed, newHandler, prevHandler);
				}
				while (handler != prevHandler);
			}

			remove
			{
				EventHandler handler = this.notificationButtonPressed;
				EventHandler prevHandler;

				do
				{
					prevHandler = handler;
					var newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = Interlocked.CompareExchange(ref this.notificationButtonPressed, newHandler, prevHandler);
				}
				while (handler != prevHandler);
			}
		}

		/// <summary>
		/// Runs on first use of the type; the timer then runs until StaticDispose.
		/// </summary>
		static RemoteENetDevice()
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				ProcessingelTimer = new MonoTimer();
			}
			else
			{
				ProcessingelTimer = new ThreadingTimer();
			}

			ProcessingelTimer.Period = (int)ProcessingInterval;
			ProcessingelTimer.Tick += EventDispatcher;
			ProcessingelTimer.Start();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteENetDevice"/> class.
		/// </summary>
		/// <param name="discoveryDevice">Discovery device that processes ENet messages.</param>
		/// <param name="name">Initial device name.</param>
		/// <param name="type">Type of the remote device.</param>
		/// <param name="mac">Initial mac address.</param>
		/// <param name="ip">Initial ip address.</param>
		/// <param name="timeToLive">Time to live in seconds.</param>
		protected RemoteENetDevice(
			ILocalENet2Device discoveryDevice,
			string name,
			ENetDeviceType type,
			PhysicalAddress mac,
			IPAddress ip,
			int timeToLive = 20)
		{
			if (discoveryDevice is null)
			{
				throw new ArgumentNullException(nameof(discoveryDevice));
			}

			if (mac is null)
			{
				throw new ArgumentNullException(nameof(mac));
			}

			// timeToLive counts DecreaseLifetime calls, not a clock.
			this._aliveTimeout = new SimpleTimeout(timeToLive);

			this._discoveryDevice = discoveryDevice;
			this.Name = name;
			this._type = type;
			this._mac = mac;
			this.IpAddress = ip;

			lock (ClassGuard)
			{
				AllDevices.Add(this);
			}
		}

		/// <summary>
		/// Disposes all RemoteDevices
		/// </summary>
		public static void StaticDispose()
		{
			// Stops dispatching for every instance; nothing here restarts it.
			ProcessingelTimer.Stop();
			if (ProcessingelTimer is IDisposable timer)
			{
				timer.Dispose();
			}
		}

		/// <summary>
		/// Dispose the device.
		/// </summary>
		public virtual void Dispose()
		{
			lock (ClassGuard)
			{
				AllDevices.Remove(this);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is available.
		/// </summary>
		/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
		public bool Available => !this._aliveTimeout.IsExpired;

		/// <summary>
		/// Gets a value indicating whether this instance can be communicated with.
		/// </summary>
		/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
		public bool CanUseIp => ENetPort.SubnetEquals(this.IpAddress, this.DiscoveryDevice.Port.IpAddress, this.DiscoveryDevice.Port.SubnetMask);

		/// <summary>
		/// Gets of sets the ip-address.
		/// </summary>
		/// <value>The ip-address.</value>
		public IPAddress IpAddress
		{
			get => this._ipAddress;
			protected set => this._ipAddress = value;
		}

		/// <summary>
		/// Gets the mac-address.
		/// </summary>
		/// <value>The mac-address.</value>
		public PhysicalAddress Mac => this._mac;

		/// <summary>
		/// Gets the discovery device processing ENet messages.
		/// </summary>
		/// <value>The discovery device.</value>
		public ILocalENet2Device DiscoveryDevice => this._discoveryDevice;

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public ENetDeviceType DeviceType => this._type;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get => this._name;
			protected set => this._name = value;
		}

		/// <summary>
		/// Gets a value indicating whether the remote-device suffered packet-loss.
		/// </summary>
		public bool ConnectionUnreliable => this._aliveTimeout.Elapsed > this._aliveTimeout.TimeOut;

		/// <summary>
		/// Gets a value indicating whether the device is currently connected.
		/// </summary>
		public abstract bool IsConnected { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the devices should permanent connected.
		/// </summary>
		public abstract bool KeepConnected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the device is muted.
		/// If this device is a member of a device group, <see cref="IsMuted"/> is always enforced
		/// by the active/reference device.
		/// </summary>
		public abstract bool IsMuted { get; set; }

		/// <summary>
		/// Gets a reference to the <see cref="IDeviceConfiguration"/>.
		/// </summary>
		public abstract IDeviceConfiguration DeviceConfiguration { get; }

		/// <summary>
		/// Force a connection-shutdown.
		/// </summary>
		public abstract void ForceDispose();

		// IENet2DeviceSympl -->

		/// <summary>
		/// Enables event notifications from Sympholight Device.
		/// </summary>
		/// <param name="enable">If the device should issue notification event.</param>
		public abstract void SetEnableDeviceNotification(bool enable);

		/// <summary>
		/// Resets the device.
		/// </summary>
		/// <returns> True if successful, false if failed.</returns>
		public abstract bool ResetDevice();

		/// <summary>
		/// Sets the devices runlevel.
		/// </summary>
		/// <param name="runlevel">The new runlevel.</param>
		/// <returns> True if successful, false if failed.</returns>
		public abstract bool SetRunlevel(ENetRunlevel runlevel);

		/// <summary>
		/// Handles a timeout event by calling the correct method on the derived instance.
		/// </summary>
		protected abstract void HandleTimeout();

		/// <summary>
		/// Sets a new timeout-value.
		/// </summary>
		/// <param name="timeOut">Milliseconds until a timeout event happens.</param>
		protected void SetTimeout(long timeOut)
		{
			// Relative to the virtual clock. With the clock at 1000, SetTimeout(2000) fires on the
			// tick where the clock reaches 3000, about 40 ticks later.
			long currentTime = Interlocked.Read(ref _lastCallTime);
			Interlocked.Exchange(ref this._eventTimeOut, currentTime + timeOut);
		}

		/// <summary>
		/// Disables any further timeout events.
		/// </summary>
		protected void DisableTimeout()
		{
			Interlocked.Exchange(ref this._eventTimeOut, long.MaxValue);
		}

		/// <summary>
		/// Resets the timeout tracker and recovers from packet loss.
		/// </summary>
		protected void ResetKeepAlive()
		{
			this._aliveTimeout.Reset();
		}

		/// <summary>
		/// Fires the notification button pressed.
		/// </summary>
		protected void FireNotificationButtonPressed()
		{
			this.notificationButtonPressed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Fires the user-visible event that notifies about a change on the connected state.
		/// </summary>
		/// <param name="e">The <see cref="ValueChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnIsConnectedChanged(ValueChangedEventArgs<bool> e)
		{
			this.isConnectedChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Will count down the remote-device liveness counter.
		/// If this device is part of a <see cref="RemoteENetDeviceGroup"/> the reference
		/// device is responsible to call this method.
		/// </summary>
		public void DecreaseLifetime()
		{
			// The counter stops at expiry instead of counting further down.
			if (this.Available)
			{
				this._aliveTimeout.Decrement();
			}
		}

		/// <summary>
		/// Dispatches remote device events.
		/// </summary>
		private static void EventDispatcher(object sender, EventArgs e)
		{
			lock (ClassGuard)
			{
				// Advanced under ClassGuard, so ticks cannot interleave and every device sees the
				// same time.
				long currentTime = Interlocked.Add(ref _lastCallTime, ProcessingInterval);

				for (int deviceIndex = 0; deviceIndex < AllDevices.Count; ++deviceIndex)
				{
					RemoteENetDevice device = AllDevices[deviceIndex];

					long timeOut = Interlocked.Read(ref device._eventTimeOut);

					if (currentTime >= timeOut)
					{
						// Cleared before the handler runs, so a handler that calls SetTimeout
						// keeps its new deadline.
						device.DisableTimeout();
						// Runs on the timer thread while ClassGuard is held, so constructing or
						// disposing a device on another thread waits until this returns.
						device.HandleTimeout();
					}
				}
			}
		}
	}
}
