using System;
using System.Net;
using System.Threading;
using Torverex.Base.Devices;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using ITimer = Torverex.Base.Timing.ITimer;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Second-generation device using the legacy handshake. It waits for device info, then goes
    /// through connect request, response, authentication and challenge to Connected. A 1 s timer
    /// drives keep-alives and the identify blink.
    /// </summary>
    public sealed class RemoteENet2DeviceLegacy : RemoteENet2Device, IRemoteENet2DeviceLegacy
    {
        public RemoteENet2DeviceLegacy(
           LocalENet2Device localDevice,
           ENetDeviceInfo deviceInfo,
           StringPropertyDescriptor nameProperty)
           : base (
               localDevice,
               deviceInfo,
               new ENet2DeviceConfigurationLegacy(deviceInfo, nameProperty),
               // Two device types of another version lived 40 instead of 20; the ENetDeviceType
               // of this version names neither, so every device gets 20.
               20)
        {
            // These checks run after the base constructor, which has already dereferenced
            // deviceInfo. A null deviceInfo therefore fails there with a NullReferenceException
            // instead.
            if (localDevice == null)
                throw new ArgumentNullException (A.LFD.K(55862));

            if (deviceInfo == null)
                throw new ArgumentNullException (A.LFD.K(49427));

            this._configuration = (ENet2DeviceConfigurationLegacy) this.DeviceConfiguration;
            this._receiverEndPoint = new IPEndPoint (deviceInfo.AddressIpSender.ManagedAddress, deviceInfo.AnswerToSocketPort);
            this.Name = this._configuration.GetPropertyValue<String> (_configuration.NameProperty);
            this.IpAddress = this._configuration.GetPropertyValue<IPAddress> (ENet2DeviceConfigurationLegacy.IpAddressProperty);

            // On Unix a different timer implementation is chosen, but both are driven through
            // ITimer.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                this._timer = new MonoTimer();
            else this._timer = new ThreadingTimer();

            this._timer.Period = 1000;
            this._timer.Tick += new EventHandler (this.OnTimerTick);
            // The timer runs from construction on, but the keep-alive tick acts only while
            // connected.
            this._timer.Start ();
            this._configuration.Changed += new EventHandler<ValueEventArgs<PropertyDescriptorBase>>(this.OnConfigurationChanged);
        }

        public override void Dispose ()
        {
            // The base Dispose disconnects, which stops the timer, before the timer itself is
            // disposed.
            base.Dispose ();

            (this._timer as IDisposable)?.Dispose ();
        }

        public void ScheduleMessage(IENet2Message msg, Int64 deadline, Int64 earliest, IPEndPoint alternativeTarget = null)
        {
            DiscoveryDevice.Port.ScheduleMessage (
               msg,
               deadline,
               earliest,
               alternativeTarget ?? this._receiverEndPoint,
               0U,
               0,
               1,
               false);
        }

        public Boolean ScheduleIfConnected(IENet2Message msg, Int64 deadline, Int64 earliest, IPEndPoint alternativeTarget = null)
        {
            // The check and the scheduling happen under one lock, so a concurrent Disconnect
            // cannot slip in between.
            lock (this._stateAccess)
            {
                if (this._currentState == RemoteENet2DeviceState.Connected)
                {
                    this.ScheduleMessage (msg, deadline, earliest, alternativeTarget);

                    return true;
                }
            }

            return false;
        }

        public void ScheduleSegmentedMessage(
           IENet2Message msg,
           Int64 deadline,
           Int64 earliest,
           UInt32 sessionNo,
           UInt16 partNo,
           UInt16 partCount,
           IPEndPoint alternativeTarget = null)
        {
            DiscoveryDevice.Port.ScheduleMessage (
               msg,
               deadline,
               earliest,
               alternativeTarget ?? this._receiverEndPoint,
               sessionNo,
               partNo,
               partCount,
               false);
        }

        public Boolean ScheduleSegmentedMessageIfConnected(
           IENet2Message msg,
           Int64 deadline,
           Int64 earliest,
           UInt32 sessionNo,
           UInt16 partNo,
           UInt16 partCount,
           IPEndPoint alternativeTarget = null)
        {
            lock (this._stateAccess)
            {
                if (this._currentState == RemoteENet2DeviceState.Connected)
                {
                    this.ScheduleSegmentedMessage (msg, deadline, earliest, sessionNo, partNo, partCount, alternativeTarget);

                    return true;
                }
            }

            return false;
        }

        public Boolean SendIfConnected(IENet2Message msg)
        {
            lock (this._stateAccess)
            {
                if (this._currentState == RemoteENet2DeviceState.Connected)
                {
                    this.SendMessage (msg);

                    return true;
                }
            }

            return false;
        }

        public override void SetEnableDeviceNotification(Boolean enable)
        {
            // Only a change sends a command. The counter is reset so the periodic refresh restarts
            // its 20-tick count.
            if (this._notificationEnabled == enable)
                return;

            this._notificationEnabled = enable;
            this._notificationTicks = 0;

            // A count of 65535 starts blinking and 0 stops it. UpdateNotificationBlink re-sends
            // the start command periodically while it is enabled.
            this.SendMessage (ENet2MessageCreator.CreateENetConnectionBlink (this.DiscoveryDevice, this, enable ? UInt16.MaxValue : (UInt16) 0, 100, 500));
        }

        public override Boolean ResetDevice ()
        {
            Int64 microseconds = HighResolutionCounter.Microseconds;
            // The second command is scheduled 500 ms after the first, so the two reach the device
            // in that order with a 1 ms window each.
            Int64 deadline = microseconds + 1000L;

            this.ScheduleMessage (ENet2MessageCreator.CreateENetCommandBasic (ENetCommandBasicClass.ResetDevice, null), deadline, microseconds);
            this.ScheduleMessage (ENet2MessageCreator.CreateENetCommandBasic (ENetCommandBasicClass.StartApplication, null), TimeUtils.AddMilliSecondsToMicros (deadline, 500L), TimeUtils.AddMilliSecondsToMicros (microseconds, 500L));
 
            return true;
        }

        public override Boolean SetRunlevel(ENetRunlevel runlevel)
        {
            switch (runlevel)
            {
                case ENetRunlevel.Bootloader:
                    this.SendMessage (ENet2MessageCreator.CreateENetCommandBasic (ENetCommandBasicClass.EnterLoader, null));
                    return true;

                case ENetRunlevel.Application:
                    this.SendMessage (ENet2MessageCreator.CreateENetCommandBasic (ENetCommandBasicClass.StartApplication, null));
                    return true;

                default:
                    return false;
            }
        }

        protected override void Disconnect()
        {
            RemoteENet2DeviceState previousState;

            lock (this._stateAccess)
            {
                previousState = this._currentState;

                // Timeouts are cancelled only while a handshake is in progress. Only a connected
                // device is told it is being disconnected and has its keep-alive timer stopped.
                switch (this._currentState)
                {
                    case RemoteENet2DeviceState.Connecting:
                        this.DisableTimeout ();
                        break;

                    case RemoteENet2DeviceState.WaitChallenge:
                        this.DisableTimeout ();
                        break;

                    case RemoteENet2DeviceState.Connected:
                        this._timer.Stop ();
                        this.SendMessage (ENet2MessageCreator.CreateENetConnectionLocalDeviceDisconnect (this.DiscoveryDevice));
                        break;
                }

                this._currentState = RemoteENet2DeviceState.Disconnected;
            }

            if (previousState == RemoteENet2DeviceState.Connected)
                this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean> (true, false));
        }

        public override Boolean IsTargetOf(ENetDeviceInfo message) =>
            message.AddressMacSender.PhysicalAddress.Equals (Mac) && 
             message.DeviceTypeSender == this.DeviceType;

        public override void HandleENet2Message(IENet2Message msg)
        {
            Boolean connected = false;

            // Button presses and device info are handled whatever the connection state, before the
            // state machine runs.
            this.CheckButtonPressed (msg);
            this.HandleDeviceInfo (msg);

            // Avoid deadlocks by releasing the lock as early as possible
            Boolean forwardMessage = false;

            lock (this._stateAccess)
            {
                switch (this._currentState)
                {
                    case RemoteENet2DeviceState.Connecting:
                        if (msg is ENetConnectionReply connectResponse)
                        {
                            this.DisableTimeout ();

                            if (connectResponse.State == ENetConnectionReplyState.Ok)
                            {                             
                                // The retry counter is reset before the first authentication
                                // request. Each request then advances it.
                                this._authenticationRetries.Reset ();
                                this.SendAuthenticationRequest ();
                                this.SetTimeout (2000L);
                                this._currentState = RemoteENet2DeviceState.WaitChallenge;
                            }

                            else this._currentState = RemoteENet2DeviceState.Disconnected;
                        }
                        
                        break;
                    
                    case RemoteENet2DeviceState.WaitChallenge:
                        if (msg is ENetConnectionResponse challenge)
                        {
                            this.DisableTimeout ();

                            if (this._securityHelper.IsChallengeAnswered (challenge.ChallengeResponse))
                            {
                                // The challenge must be answered successfully the number of times
                                // set by the counter of 3 before the device counts as connected.
                                // Until then, each success triggers another request.
                                if (this._authenticationRetries.IsExpired)
                                {
                                    this._keepAliveCounter.Reset ();
                                    this._timer.Start ();
                                    this._currentState = RemoteENet2DeviceState.Connected;
                                    connected = true;
                                }
                                else
                                {
                                    this.SendAuthenticationRequest ();

                                    // Try again in 2 seconds
                                    this.SetTimeout (2000L);
                                }
                            }
                            else this._currentState = RemoteENet2DeviceState.Disconnected;
                        }

                        break;

                    case RemoteENet2DeviceState.Connected:
                        forwardMessage = true;
                        
                        break;
                }
            }

            // Events are raised only after the lock is released.
            if (connected)
                this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean> (false, true));

            if (forwardMessage)
                this.FireENet2MessageReceived (msg);
        }

        private void SendAuthenticationRequest()
        {
            this.SendMessage (ENet2MessageCreator.CreateENetConnectionLocalDeviceChallenge (this.DiscoveryDevice, this._securityHelper.NewChallenge (), ENetChallengeType.None));
            // Every request, including the first, advances the retry counter that decides when the
            // challenge phase is complete.
            this._authenticationRetries.Decrement ();
        }

        private void UpdateDeviceInfo(ENetDeviceInfo deviceInfo)
        {
            this._receiverEndPoint = new IPEndPoint (deviceInfo.AddressIpSender.ManagedAddress, deviceInfo.AnswerToSocketPort);
            IPAddress managedAddress1 = this._configuration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;
            this._configuration.Update (deviceInfo);
            IPAddress managedAddress2 = this._configuration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;

            // ConnectedToChanged fires only when the device reports a different host address.
            // Equal or both-null addresses raise nothing.
            if (Object.Equals (managedAddress1, managedAddress2))
                return;

            this.FireDeviceConnectedToChanged (new ENetDeviceConnectedToChangedEventArgs (managedAddress1, managedAddress2, this.Mac));
        }

        private void OnConfigurationChanged(Object sender, EventArgs e)
        {
            this.Name = this._configuration.GetPropertyValue<String> (_configuration.NameProperty);
            this.IpAddress = this._configuration.GetPropertyValue<IPAddress> (ENet2DeviceConfigurationLegacy.IpAddressProperty);
        }

        private void UpdateNotificationBlink()
        {
            // With the 1 s timer, or one call per device info message, the blink is refreshed
            // every 20th call.
            if (!this._notificationEnabled || ++this._notificationTicks < 20)
                return;

            this._notificationTicks = 0;
            
            this.SendMessage (ENet2MessageCreator.CreateENetConnectionBlink (this.DiscoveryDevice, this, 65535, 100, 500));
        }

        private void HandleDeviceInfo(IENet2Message msg)
        {
            Boolean disconnected = false;
            Boolean connected = false;

            if (msg is ENetDeviceInfo enetDeviceInfo)
            {
                this.UpdateDeviceInfo (enetDeviceInfo);
                this.UpdateNotificationBlink ();
                this.ResetKeepAlive ();

                if (this.KeepConnected && !this.IsMuted)
                {
                    switch (this._currentState)
                    {
                        case RemoteENet2DeviceState.Disconnected:
                            // A legacy info message of another version whose atq is 0 does not start
                            // a connection; no device info of this version carries it, so every
                            // device info may, if CanUseIp allows it.
#if LEGACY_INFO_OF_ANOTHER_VERSION
                            if (!(msg is A.LGY legacyInfo) || legacyInfo.atq > (Byte) 0)
#endif
                            {
                                if (this.CanUseIp)
                                {
                                    this.SendMessage (ENet2MessageCreator.CreateENetConnectionLocalDevice (this.DiscoveryDevice));

                                    // At run level Bootloader the device is treated as connected at once,
                                    // with no handshake. The keep-alive timer is not restarted on
                                    // this path.
                                    if (enetDeviceInfo.GetRunlevel () != ENetRunlevel.Bootloader)
                                    {
                                        this._currentState = RemoteENet2DeviceState.Connecting;
                                        this.SetTimeout (2000L);
                                    }
                                    else
                                    {
                                        this._currentState = RemoteENet2DeviceState.Connected;
                                        connected = true;
                                    }
                                }
                            }

                            break;

                        case RemoteENet2DeviceState.Connected:
                            // If the device reports a link to a different MAC address than our
                            // port, it has been taken by another host, so this side drops the
                            // connection without sending anything.
                            if (!enetDeviceInfo.AddressMacConnectedTo.PhysicalAddress.Equals (
                                    DiscoveryDevice.Port.PhysicalAddress))
                            {
                                this._timer.Stop ();
                                this._currentState = RemoteENet2DeviceState.Disconnected;
                                disconnected = true;
                            }

                            break;
                    }
                }
            }
            
            if (disconnected)
                this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean> (true, false));

            if (connected)
                this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean> (false, true));
        }

        private void CheckButtonPressed(IENet2Message msg)
        {
            if (msg is ENetConnectionSelect)
                this.FireNotificationButtonPressed ();
        }

        private void OnTimerTick(Object sender, EventArgs e)
        {
            // If a previous tick is still running, this tick is skipped instead of queuing up
            // behind it.
            if (!Monitor.TryEnter (this._timerLock))
                return;

            lock (this._stateAccess)
            {
                if (this._currentState == RemoteENet2DeviceState.Connected)
                {
                    lock (this._keepAliveCounter)
                    {
                        // A keep-alive is sent only once every 5 ticks, when the counter runs out,
                        // and the counter is then reset.
                        if (this._keepAliveCounter.IsExpired)
                        {
                            this.SendMessage (ENet2MessageCreator.CreateENetConnectionRefresh (this.DiscoveryDevice));
                            this._keepAliveCounter.Reset ();
                        }
                        else this._keepAliveCounter.Decrement ();
                    }
                }
            }

            Monitor.Exit (this._timerLock);
        }

        private readonly ITimer _timer;
        private readonly ENet2DeviceConfigurationLegacy _configuration;
        private readonly SimpleTimeout _authenticationRetries = new SimpleTimeout (3);
        private readonly SimpleTimeout _keepAliveCounter = new SimpleTimeout (5);
        private readonly Object _timerLock = new Object();
        private Boolean _notificationEnabled;
        private Int32 _notificationTicks;
    }
}
