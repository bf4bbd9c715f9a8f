/*
 * Represents one Sympholight device reached over an ENet discovery port, and holds its
 * configuration, which is built from the device info message. Each incoming device info message
 * refreshes the reply endpoint and the configuration state, resets the keep-alive and may repeat
 * the notification blink. Select messages are reported as notification button presses. All
 * messages are then passed on through ENet2MessageReceived. Outgoing messages are scheduled on the
 * discovery port toward the endpoint taken from the last device info.
 */
#region

using System;
using System.Net;

using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Event data that carries the device user who held the device before.
/// </summary>
internal sealed class RemoteDeviceRequestableEventArgs : EventArgs
{
    public RemoteDeviceRequestableEventArgs(IEnetDeviceUser previousUser)
    {
        PreviousUser = previousUser;
    }

    public IEnetDeviceUser PreviousUser { get; }
}

internal class RemoteENet2DeviceSympholight : Torverex.Devices.ENet.Management.RemoteENet2Device,
    IRemoteENet2DeviceSympholight
{
    private readonly ENet2DeviceConfigurationSympholight
        _deviceConfiguration;

    private bool _enableNotifications;
    /// <summary>
    /// Counts device info messages while notifications are on. The blink is sent again on every
    /// 20th one.
    /// </summary>
    private int _notificationOverflowCounter;

    internal RemoteENet2DeviceSympholight(
        ENetPortDiscoveryManager localDevice,
        ENetDeviceInfoSympholight deviceInfo,
        IDateTimeProvider? dateTimeProvider,
        StringPropertyDescriptor nameProperty)
        : base(localDevice,
            deviceInfo,
            new ENet2DeviceConfigurationSympholight(deviceInfo, dateTimeProvider!, nameProperty),
            20)
    {
        if (localDevice == null)
        {
            throw new ArgumentNullException(nameof(localDevice));
        }

        if (deviceInfo == null)
        {
            throw new ArgumentNullException(nameof(deviceInfo));
        }

        InstanceId = deviceInfo.InstanceId;
        _deviceConfiguration = (ENet2DeviceConfigurationSympholight)DeviceConfiguration;
        // Replies go to the sender IP and to the port the device asked for answers on.
        // UpdateDeviceInfo replaces this endpoint on each new device info.
        _receiverEndPoint = new IPEndPoint(
            deviceInfo.AddressIpSender.ManagedAddress,
            deviceInfo.AnswerToSocketPort);
        Name = _deviceConfiguration.GetPropertyValue(_deviceConfiguration.NameProperty);
        IpAddress = _deviceConfiguration.GetPropertyValue(
            ENet2DeviceConfigurationSympholight.
                IpAddressProperty);

        // Keeps Name, IpAddress and PerformanceIndex in step with later configuration updates.
        _deviceConfiguration.Changed +=HandleDeviceConfigurationChanged;

        PerformanceIndex = deviceInfo.PerformanceIndex;
    }

    public Guid InstanceId { get; }

    public uint PerformanceIndex { get; private set; }

    /// <summary>
    /// Sends one unsegmented message: session 0, part 0, part count 1.
    /// </summary>
    public void ScheduleMessage(IENet2Message msg, long deadline, long earliest)
        =>
            DiscoveryDevice.Port.ScheduleMessage(
                msg,
                deadline,
                earliest,
                _receiverEndPoint!,
                0,
                0,
                1,
                false);

    public void ScheduleSegmentedMessage(
        IENet2Message msg,
        long deadline,
        long earliest,
        uint sessionNo,
        ushort partNo,
        ushort partCount) =>
        DiscoveryDevice.Port.ScheduleMessage(
            msg,
            deadline,
            earliest,
            _receiverEndPoint!,
            sessionNo,
            partNo,
            partCount,
            false);

    /// <summary>
    /// Acts only when the state changes. Enabling sends a connection blink with ushort.MaxValue and
    /// disabling sends one with 0, and the refresh counter starts again from zero either way.
    /// </summary>
    public override void SetEnableDeviceNotification(bool enable)
    {
        if (_enableNotifications != enable)
        {
            _enableNotifications = enable;
            _notificationOverflowCounter = 0;
            var message = !enable
                ? ENet2MessageCreator.CreateENetConnectionBlink(
                    DiscoveryDevice,
                    this,
                    0,
                    100,
                    500)
                : ENet2MessageCreator.CreateENetConnectionBlink(
                    DiscoveryDevice,
                    this,
                    ushort.MaxValue,
                    100,
                    500);

            SendMessage(message, null);
        }
    }

    public override bool ResetDevice() => false;

    public override bool SetRunlevel(ENetRunlevel runlevel) => false;

    protected override void Disconnect()
    {
        // not supported
    }

    /// <summary>
    /// Matches a device info on sender MAC address and device type together.
    /// </summary>
    public override bool IsTargetOf(ENetDeviceInfo message) =>
        message.AddressMacSender.PhysicalAddress.Equals(Mac) &&
        message.DeviceTypeSender == DeviceType;

    /// <summary>
    /// Select and device-info handling run before the event is raised, so subscribers already see
    /// the updated configuration and endpoint.
    /// </summary>
    public override void HandleENet2Message(IENet2Message msg)
    {
        HandleSelectMessage(msg);
        HandleDeviceInfo(msg);

        FireENet2MessageReceived(msg);
    }

    private void UpdateDeviceInfo(ENetDeviceInfoSympholight deviceInfoMsg)
    {
        _receiverEndPoint = new IPEndPoint(
            deviceInfoMsg.AddressIpSender.ManagedAddress,
            deviceInfoMsg.AnswerToSocketPort);

        // The connected-to IP is read before and after the update. A difference raises
        // ConnectedToChanged, which the live interface reports as an availability change.
        var oldIp = _deviceConfiguration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;
        _deviceConfiguration.UpdateCurrentState(deviceInfoMsg);
        var newIp = _deviceConfiguration.CurrentDeviceInfoMessage.AddressIpConnectedTo.ManagedAddress;

        if (!Equals(oldIp, newIp))
        {
            FireDeviceConnectedToChanged(
                new ENetDeviceConnectedToChangedEventArgs(oldIp, newIp, Mac));
        }
    }

    private void HandleDeviceConfigurationChanged(object sender, EventArgs e)
    {
        Name = _deviceConfiguration.GetPropertyValue(_deviceConfiguration.NameProperty);
        IpAddress = _deviceConfiguration.GetPropertyValue(
            ENet2DeviceConfigurationSympholight.
                IpAddressProperty);
        PerformanceIndex = _deviceConfiguration.GetPropertyValue(
            ENet2DeviceConfigurationSympholight.
                PerformanceIndexProperty);
    }

    private void RefreshDeviceNotification()
    {
        if (!_enableNotifications)
        {
            return;
        }

        _notificationOverflowCounter++;
        // Example: after enabling, the 20th following device info takes the counter to 20, the
        // blink is sent again and counting starts over at 0.
        if (_notificationOverflowCounter < 20)
        {
            return;
        }

        _notificationOverflowCounter = 0;
        SendMessage(ENet2MessageCreator.CreateENetConnectionBlink(
            DiscoveryDevice,
            this,
            ushort.MaxValue,
            100,
            500), null);
    }

    private void HandleDeviceInfo(IENet2Message msg)
    {
        if (msg is ENetDeviceInfoSympholight deviceInfoMsg)
        {
            UpdateDeviceInfo(deviceInfoMsg);
            RefreshDeviceNotification();
            // Only device info messages reset the keep-alive. Other message types leave it as it
            // is.
            ResetKeepAlive();
        }
    }

    private void HandleSelectMessage(IENet2Message msg)
    {
        if (msg is ENetConnectionSelect)
        {
            FireNotificationButtonPressed();
        }
    }
}
