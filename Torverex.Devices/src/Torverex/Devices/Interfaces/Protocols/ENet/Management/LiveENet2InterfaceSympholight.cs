/*
 * Tracks one Sympholight device, keyed by its instance Guid, for the device manager. It turns
 * configuration changes into name, performance-index and status events, and sends each ENet2
 * message to the remote instance manager before raising its own event. SetDevice moves all
 * subscriptions and remote-instance registration from the old device object to the new one.
 * NotifySecondaryRoute adds further network paths to the same device, and their messages go
 * through the same handler. Firmware, file upload, reset and system-device assignment are all
 * turned off here.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.RemoteControl;
#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

internal class LiveENet2InterfaceSympholight : LiveENetInterface<Guid>, ILiveENet2InterfaceSympholight
{
    /// <summary>
    /// Milliseconds, compared against Environment.TickCount deltas: DeviceStatusChanged is raised
    /// again after more than 30 s even if no status value has changed.
    /// </summary>
    private const int DeltaForNextStatusUpdate = 30000;
    protected readonly IRemoteInstanceManager _remoteInstanceManager;

    /// <summary>
    /// Extra routes to the same device, kept unique by DiscoveryDevice; their IP addresses make up
    /// AlternativeIpAddresses.
    /// </summary>
    private readonly List<IRemoteENet2DeviceSympholight> _secondaryRoutes =
        new List<IRemoteENet2DeviceSympholight>();

    /// <summary>
    /// Last reported controllers in show, connected controllers and mute flag. The -1 counts make
    /// sure the first real configuration change raises DeviceStatusChanged.
    /// </summary>
    private Tuple<int, int, bool> _oldDeviceStatus =
        new Tuple<int, int, bool>(-1, -1, true);
    private int _lastStatusUpdateTime = Environment.TickCount;
    private string _oldName = string.Empty;

    internal LiveENet2InterfaceSympholight(
        IDevicesManager owner,
        IRemoteInstanceManager remoteInstanceManager,
        IRemoteENet2DeviceSympholight device,
        bool isSelf = false)
        : base(owner, (RemoteENet2DeviceSympholight)device, LiveDeviceType.Sympholight)
    {
        _remoteInstanceManager = remoteInstanceManager;
        IsSelf = isSelf;
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        // The identifier is the device's instance Guid; RepresentsInternal matches incoming
        // devices against it.
        Identifier = device.InstanceId;

        SetDevice(device);

        PerformanceIndex = device.PerformanceIndex;
    }

    public event EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>>? DeviceStatusChanged;

    public bool IsSelf { get; }

    public uint PerformanceIndex { get; private set; }

    public event EventHandler<ValueChangedEventArgs<uint>>? PerformanceIndexChanged;

    public IEnumerable<IPAddress> AlternativeIpAddresses =>
        _secondaryRoutes.Select(d => d.IpAddress);

    internal event EventHandler<ENet2MessageReceivedEventArgs>? ENet2MessageReceived;

    public int ControllersInShow => _oldDeviceStatus.Item1;

    public int ConnectedControllers => _oldDeviceStatus.Item2;

    public bool IsMuted => _oldDeviceStatus.Item3;

    public override bool HasWebInterface => true;

    /// <summary>
    /// False when Device is null or is not a RemoteENet2Device, as well as when it is unavailable
    /// or cannot use IP.
    /// </summary>
    public override bool IsAvailable
    {
        get
        {
            var d = Device as Torverex.Devices.ENet.Management.RemoteENet2Device;
            return d is
            {
                Available: true,
                CanUseIp: true
            };
        }
    }

    public override bool SupportsFileUpload() => false;

    public override bool IsFirmwareUpdateAvailable(
        out bool isCriticalUpdate,
        out VersionNo newerVersion)
    {
        isCriticalUpdate = false;
        newerVersion = VersionNo.Empty;
        return false;
    }

    public override bool UpdateFirmware(
        object token,
        bool retryOnError,
        bool ignorePreviousVersion) => false;

    public override void AssignSystemDevice(ISystemDevice systemDevice) {}

    public override void RemoveSystemDevice() {}

    public void DisconnectInterfaces() {}

    protected override ENetFileTransfer CreateFileUpload(
        object token,
        string displayName,
        string fileName,
        ENetRunlevel requiredRunlevel,
        bool retryOnError,
        byte[] data,
        int initialWaitTime) =>
        // should not happen as not supported
        null!;

    protected override string? GetFirmwarePassword() => null;

    /// <summary>
    /// Swaps the backing device. Handlers, the remote-instance registration, the remote control
    /// client and all secondary routes of the old device are removed before base.SetDevice, so no
    /// event from the old device reaches this interface afterwards. Passing null leaves the
    /// interface detached. Passing the current device does nothing.
    /// </summary>
    public void SetDevice(IRemoteENet2Device device)
    {
        if (ReferenceEquals(device, Device))
        {
            return;
        }

        if (Device is IRemoteENet2Device oldDevice)
        {
            oldDevice.ConnectedToChanged -= HandleManagedENetDeviceConnectedToChanged;

            oldDevice.DeviceConfiguration.Changed -= HandleDeviceConfigurationChanged;
            oldDevice.ENet2MessageReceived -= HandleDeviceENet2MessageReceived;

            if (oldDevice.DeviceConfiguration is ENet2DeviceConfigurationSympholight oldC)
            {
                // Detaches the remote control client from the old configuration so it no longer
                // points at this interface.
                oldC.RemoteControlClient = null;
            }

            ((RemoteInstanceManager)_remoteInstanceManager).RemoveRemoteInstance(this);

            for (var i = 0; i < _secondaryRoutes.Count; i++)
            {
                _secondaryRoutes[i].ENet2MessageReceived -= HandleDeviceENet2MessageReceived;
            }

            // Secondary routes belong to the old device, so they are dropped. NotifySecondaryRoute
            // has to add them again for the new device.
            _secondaryRoutes.Clear();
        }

        base.SetDevice((RemoteENetDevice)device);

        if (device == null)
        {
            return;
        }

        device.ConnectedToChanged += HandleManagedENetDeviceConnectedToChanged;
        device.DeviceConfiguration.Changed += HandleDeviceConfigurationChanged;
        device.ENet2MessageReceived += HandleDeviceENet2MessageReceived;

        if (device.DeviceConfiguration is ENet2DeviceConfigurationSympholight c)
        {
            var hardwareBase = device.DeviceConfiguration.GetPropertyValue<SympholightHardwareBase>(
                ENet2DeviceConfigurationSympholight.HardwareBaseProperty);
            // Only the X35 and X36 hardware bases get a remote control client from the remote
            // instance manager. Other bases keep whatever the configuration holds.
            if (hardwareBase == SympholightHardwareBase.X35 ||
                hardwareBase == SympholightHardwareBase.X36)
            {
                c.RemoteControlClient =
                    ((RemoteInstanceManager)_remoteInstanceManager).GetRemoteControl(this);
            }
        }
    }

    /// <summary>
    /// Records another route to this device unless one with the same DiscoveryDevice (compared with
    /// ==) is already listed. A duplicate would subscribe the handler twice and deliver every
    /// message twice.
    /// </summary>
    public void NotifySecondaryRoute(IRemoteENet2DeviceSympholight remoteDevice)
    {
        var alreadyKnown = false;
        for (var i = 0; i < _secondaryRoutes.Count; i++)
        {
            if (_secondaryRoutes[i].DiscoveryDevice ==
                remoteDevice.DiscoveryDevice)
            {
                alreadyKnown = true;
                break;
            }
        }

        if (!alreadyKnown)
        {
            _secondaryRoutes.Add(remoteDevice);
            remoteDevice.ENet2MessageReceived += HandleDeviceENet2MessageReceived;
        }
    }

    /// <summary>
    /// True only for a Sympholight remote device whose InstanceId equals this interface's
    /// Identifier. Every other device type gives false.
    /// </summary>
    public override bool RepresentsInternal(RemoteENetDevice device)
    {
        if (device is RemoteENet2DeviceSympholight remoteDevice)
        {
            if (remoteDevice.InstanceId == Identifier)
            {
                return true;
            }
        }

        return false;
    }

    private void HandleDeviceENet2MessageReceived(
        object? sender,
        ENet2MessageReceivedEventArgs e)
    {
        ((RemoteInstanceManager)_remoteInstanceManager).HandleIncomingMessage(this, e.Message);

        ENet2MessageReceived?.Invoke(this, e);
    }

    /// <summary>
    /// Runs on every configuration change. The name, the performance index and the status triple
    /// are each compared with their last known value, and an event is raised only for the ones that
    /// differ.
    /// </summary>
    private void HandleDeviceConfigurationChanged(object sender, EventArgs e)
    {
        if (string.Compare(_oldName, Name, StringComparison.InvariantCulture) != 0)
        {
            // The event is raised before _oldName is updated, so it carries both the previous and
            // the new name.
            OnDeviceNameChanged(new ValueChangedEventArgs<string>(_oldName, Name));
            _oldName = Name;
        }

        var newPerformanceIndex =
            Device!.DeviceConfiguration.GetPropertyValue<uint>(
                ENet2DeviceConfigurationSympholight.PerformanceIndexProperty);
        if (newPerformanceIndex != PerformanceIndex)
        {
            // Raised before the property is set, so a handler that reads PerformanceIndex still
            // sees the old value.
            FireDevicePerformanceIndexChanged(
                new ValueChangedEventArgs<uint>(PerformanceIndex, newPerformanceIndex));
            PerformanceIndex = newPerformanceIndex;
        }

        var controllersInShow =
            Device.DeviceConfiguration.GetPropertyValue<int>(
                ENet2DeviceConfigurationSympholight.ControllersInShowProperty);
        var connectedControllers = Device.DeviceConfiguration.GetPropertyValue<int>(
            ENet2DeviceConfigurationSympholight.ConnectedControllersProperty);
        var isMuted = Device.DeviceConfiguration.GetPropertyValue<bool>(
            ENet2DeviceConfigurationSympholight.IsMutedProperty);
        // TickCount arithmetic in int wraps, so the difference stays correct when the counter
        // overflows. Example: if 30001 ms have passed with all three values the same, the event
        // fires anyway and old and new hold equal values.
        if (_oldDeviceStatus.Item1 != controllersInShow ||
            _oldDeviceStatus.Item2 != connectedControllers ||
            _oldDeviceStatus.Item3 != isMuted || Environment.TickCount - _lastStatusUpdateTime >
            DeltaForNextStatusUpdate)
        {
            var newStatus =
                new Tuple<int, int, bool>(controllersInShow, connectedControllers, isMuted);
            FireDeviceStatusChanged(
                new ValueChangedEventArgs<Tuple<int, int, bool>>(
                    _oldDeviceStatus,
                    newStatus));
            _oldDeviceStatus = newStatus;
            _lastStatusUpdateTime = Environment.TickCount;
        }
    }

    private void FireDeviceStatusChanged(ValueChangedEventArgs<Tuple<int, int, bool>>
        valueChangedEventArgs) => DeviceStatusChanged?.Invoke(this, valueChangedEventArgs);

    private void
        FireDevicePerformanceIndexChanged(ValueChangedEventArgs<uint> valueChangedEventArgs) =>
        PerformanceIndexChanged?.Invoke(this, valueChangedEventArgs);

    /// <summary>
    /// A change of the IP address the device is connected to is passed on as an availability
    /// change.
    /// </summary>
    private void HandleManagedENetDeviceConnectedToChanged(
        object sender,
        ENetDeviceConnectedToChangedEventArgs e)
    {
        OnIsAvailableChanged(e);
    }
}
