/*
 * Represents one remote device reached through the discovery device's port, and keeps its name, IP
 * address, performance index and reply endpoint in step with its configuration and with incoming
 * device-info messages. Every incoming message goes through HandleENet2Message. A
 * connection-select message raises the notification-button event. A Sympholight device-info
 * message refreshes the endpoint and configuration, reports a change of connected-to address,
 * advances the blink counter and resets the keep-alive. Every message is then passed on to
 * listeners. Notification blinking is sent once when it is switched on and again on every
 * twentieth device-info message while it stays on.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Internal.Enet.Management
{
    internal sealed class RemoteENet2DeviceSympholight : RemoteENet2Device, IRemoteENet2DeviceSympholight
    {
        /// <summary>
        /// This is the same object handed to the base constructor as DeviceConfiguration, kept here
        /// under its concrete type.
        /// </summary>
        private readonly ENet2DeviceConfigurationSympholight _configuration;

        private bool _notificationEnabled;

        /// <summary>
        /// Counts device-info messages since the last blink was sent. It is reset to 0 whenever
        /// notification is switched on or off.
        /// </summary>
        private int _blinkCounter;

        private readonly Guid _instanceId;

        private uint _performanceIndex;

        public Guid InstanceId => _instanceId;

        public uint PerformanceIndex
        {
            get { return _performanceIndex; }

            private set { _performanceIndex = value; }
        }

        internal RemoteENet2DeviceSympholight(
            KPY aObserverTarget,
            ENetDeviceInfoSympholight aEnetDeviceInfo,
            IDateTimeProvider aDateTimeProvider,
            StringPropertyDescriptor aFriendlyNameProperty)
            : base(aObserverTarget, aEnetDeviceInfo, new ENet2DeviceConfigurationSympholight(aEnetDeviceInfo, aDateTimeProvider, aFriendlyNameProperty), 20)
        {
            // These checks run after the base constructor call, so they guard the body's own use
            // of the arguments.
            if (aObserverTarget == null)
            {
                throw new ArgumentNullException(LFD.K(55862));
            }
            if (aEnetDeviceInfo == null)
            {
                throw new ArgumentNullException(LFD.K(49427));
            }
            _instanceId = aEnetDeviceInfo.InstanceId;
            // The cast always holds, because the base was given a new
            // ENet2DeviceConfigurationSympholight in the constructor call above.
            _configuration = (ENet2DeviceConfigurationSympholight)DeviceConfiguration;
            _receiverEndPoint = new System.Net.IPEndPoint(aEnetDeviceInfo.AddressIpSender.ManagedAddress, (int)aEnetDeviceInfo.AnswerToSocketPort);
            base.Name = _configuration.GetPropertyValue(_configuration.NameProperty);
            IpAddress = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.IpAddressProperty);
            // From here on, any configuration change refreshes Name, IpAddress and
            // PerformanceIndex through OnConfigurationChanged.
            _configuration.Changed += OnConfigurationChanged;
            PerformanceIndex = aEnetDeviceInfo.PerformanceIndex;
        }

        /// <summary>
        /// Sends as an unsegmented message, with session 0 and part 0 of a count of 1.
        /// ScheduleSegmentedMessage passes the caller's session and part numbers instead.
        /// </summary>
        public void ScheduleMessage(IENet2Message msg, long deadline, long earliest)
        {
            DiscoveryDevice.Port.ScheduleMessage(msg, deadline, earliest, _receiverEndPoint, 0u, 0, 1, false);
        }

        public void ScheduleSegmentedMessage(IENet2Message msg, long deadline, long earliest, uint sessionNo, ushort partNo, ushort partCount)
        {
            DiscoveryDevice.Port.ScheduleMessage(msg, deadline, earliest, _receiverEndPoint, sessionNo, partNo, partCount, false);
        }

        public override void SetEnableDeviceNotification(bool enable)
        {
            // Asking for the state already in force sends nothing, so repeated calls do not flood
            // the device with blink messages.
            if (_notificationEnabled == enable)
            {
                return;
            }
            _notificationEnabled = enable;
            _blinkCounter = 0;
            // Switching on passes ushort.MaxValue and switching off passes 0.
            // TickNotificationBlink re-sends the same switch-on message later.
            ENetConnectionBlink eNetConnectionBlink = ENet2MessageCreator.CreateENetConnectionBlink(DiscoveryDevice, this, enable ? ushort.MaxValue : ((ushort)0), 100, 500);
            SendMessage(eNetConnectionBlink, null);
        }

        public override bool ResetDevice()
        {
            return false;
        }

        public override bool SetRunlevel(ENetRunlevel runlevel)
        {
            return false;
        }

        protected override void Disconnect()
        {
        }

        /// <summary>
        /// A device matches only when both the sender MAC and the sender device type agree. The
        /// same MAC with another device type returns false.
        /// </summary>
        public override bool IsTargetOf(ENetDeviceInfo message)
        {
            if (message.AddressMacSender.PhysicalAddress.Equals(Mac))
            {
                return message.DeviceTypeSender == DeviceType;
            }
            return false;
        }

        public override void HandleENet2Message(IENet2Message msg)
        {
            // The device-info handling runs before FireENet2MessageReceived, so listeners already
            // see the updated endpoint and configuration.
            HandleConnectionSelect(msg);
            HandleDeviceInfo(msg);
            FireENet2MessageReceived(msg);
        }

        private void UpdateFromDeviceInfo(ENetDeviceInfoSympholight aDevInfoMsg)
        {
            // The reply endpoint follows the sender address and answer port of each device-info
            // message, so later scheduled messages reach the device after it moves.
            _receiverEndPoint = new System.Net.IPEndPoint(aDevInfoMsg.AddressIpSender.ManagedAddress, (int)aDevInfoMsg.AnswerToSocketPort);
            // The connected-to address is read before and after the configuration takes in the
            // message, so that a change caused by this message can be detected.
            System.Net.IPAddress managedAddress = _configuration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;
            _configuration.D(aDevInfoMsg);
            System.Net.IPAddress managedAddress2 = _configuration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;
            // object.Equals also treats two null addresses as equal. The event fires only when the
            // address really changed, for example from a null address to an assigned one.
            if (!object.Equals(managedAddress, managedAddress2))
            {
                ENetDeviceConnectedToChangedEventArgs eventArgs = new ENetDeviceConnectedToChangedEventArgs(managedAddress, managedAddress2, Mac);
                FireDeviceConnectedToChanged(eventArgs);
            }
        }

        private void OnConfigurationChanged(object sender, System.EventArgs e)
        {
            base.Name = _configuration.GetPropertyValue(_configuration.NameProperty);
            IpAddress = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.IpAddressProperty);
            PerformanceIndex = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.PerformanceIndexProperty);
        }

        private void TickNotificationBlink()
        {
            if (_notificationEnabled)
            {
                _blinkCounter++;
                // Counting starts from 0 when notification is switched on. The twentieth
                // device-info message after that re-sends the blink and sets the counter back to
                // 0. The count then starts again, so blinking repeats every 20 messages.
                if (_blinkCounter >= 20)
                {
                    _blinkCounter = 0;
                    ENetConnectionBlink packet = ENet2MessageCreator.CreateENetConnectionBlink(DiscoveryDevice, this, ushort.MaxValue, 100, 500);
                    SendMessage(packet, null);
                }
            }
        }

        private void HandleDeviceInfo(IENet2Message aMessage)
        {
            ENetDeviceInfoSympholight eNetDeviceInfoSympholight = aMessage as ENetDeviceInfoSympholight;
            if (eNetDeviceInfoSympholight != null)
            {
                UpdateFromDeviceInfo(eNetDeviceInfoSympholight);
                TickNotificationBlink();
                // Only Sympholight device-info messages reset the keep-alive. Other message types
                // do not.
                ResetKeepAlive();
            }
        }

        private void HandleConnectionSelect(IENet2Message msg)
        {
            ENetConnectionSelect eNetConnectionSelect = msg as ENetConnectionSelect;
            if (eNetConnectionSelect != null)
            {
                FireNotificationButtonPressed();
            }
        }
    }
}
