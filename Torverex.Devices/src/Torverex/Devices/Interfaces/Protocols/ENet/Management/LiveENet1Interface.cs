/*
 * Represents a live first-generation ENet device identified by its MAC address. It offers no file
 * upload or firmware update: those overrides return false or null. SetDevice moves the
 * configuration-change subscription from the old remote device to the new one. Each configuration
 * change becomes a name-changed event only when the name differs from the one last reported.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Torverex.Base.Logging;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Description;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Contracts.Internal.EventArgs;
using A;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

public sealed class LiveENet1Interface : LiveENetInterface<PhysicalAddress>
{
    private string previousName = "";

    /// <summary>
    /// False whenever the current device is not a RemoteENet1Device, including when it is null, and
    /// also when the device is unavailable or cannot use IP.
    /// </summary>
    public override bool IsAvailable => base.Device is RemoteENet1Device && (base.Device.Available && base.Device.CanUseIp);

    public LiveENet1Interface(IDevicesManager owner, RemoteENet1Device device)
        : base(owner, device, LiveDeviceType.ENet1)
    {
        // The base constructor has already been given the device at this point, so a null device
        // reaches it before this check throws.
        if (device == null)
        {
            throw new ArgumentNullException("device");
        }
        // The MAC is the identity that RepresentsInternal compares against and that
        // AssignSystemDevice writes out.
        base.Identifier = device.Mac;
        SetDevice(device);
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

    public override void AssignSystemDevice(ISystemDevice systemDevice)
    {
        // Does nothing when the system device has no sole Ethernet bus interface.
        var systemInterface = systemDevice.FindSoleInterface(EthernetBusInterface.Type);
        systemInterface?.SetAttributeValue(EthernetBusInterface.AttributeMac, base.Identifier);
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

    public void SetDevice(RemoteENet1Device device)
    {
        // Returning early for the same device prevents the change handler from being subscribed a
        // second time.
        if (device == base.Device)
        {
            return;
        }
        RemoteENet1Device remoteENet1Device = base.Device as RemoteENet1Device;
        if (remoteENet1Device != null)
        {
            remoteENet1Device.DeviceConfiguration.Changed -= OnDeviceConfigurationChanged;
        }
        base.SetDevice(device);
        if (device != null)
        {
            device.DeviceConfiguration.Changed += OnDeviceConfigurationChanged;
        }
    }

    public override bool RepresentsInternal(RemoteENetDevice device)
    {
        return base.Identifier.Equals(device.Mac);
    }

    protected override void OnIsMutedChanged(bool mute)
    {
        base.OnIsMutedChanged(mute);
        // Base handling runs first, then the mute state is passed on to the device.
        base.Device.IsMuted = mute;
    }

    private void OnDeviceConfigurationChanged(object sender, EventArgs e)
    {
        // previousName starts empty, so the first change with a non-empty name reports "" as the
        // old value. The comparison uses the invariant culture rather than ordinal comparison.
        if (string.Compare(previousName, base.Name, StringComparison.InvariantCulture) != 0)
        {
            this.OnDeviceNameChanged(new ValueChangedEventArgs<string>(previousName, base.Name));
            previousName = base.Name;
        }
    }
}
