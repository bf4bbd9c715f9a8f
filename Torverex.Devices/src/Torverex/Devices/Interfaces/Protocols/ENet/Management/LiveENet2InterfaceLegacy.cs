/*
 * Represents a legacy-generation device as a live interface keyed by its MAC address. It decides
 * availability, firmware-update need and the upload password from the device's configuration
 * properties. SetDevice swaps the underlying remote device and moves the handlers for
 * connection-target changes, configuration changes and incoming messages from the old device to
 * the new one. A static list of this host's IPv4 addresses on up Ethernet and Wi-Fi adapters is
 * filled at type initialization and refilled on each network address change, and IsAvailable
 * checks the device's connected-to address against it. Firmware checks pass SymplHardwareType.None
 * to ENetUpdates, and uploads are built as ENet2FileTransferLegacy.
 */
using Torverex.Base.Net;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Description;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Contracts.Internal.EventArgs;
using A;
using Torverex.Devices.Network;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    public sealed class LiveENet2InterfaceLegacy : LiveENetInterface<PhysicalAddress>
    {
        /// <summary>
        /// Upload password per device type; a type that is not listed gets null from
        /// GetFirmwarePassword.
        /// </summary>
        private static readonly Dictionary<ENetDeviceType, string> Passwords = new Dictionary<ENetDeviceType, string>
        {
            { ENetDeviceType.ButlerXtDi, "enet" },
            { ENetDeviceType.ButlerXtMix6K, "7530" },
            { ENetDeviceType.ButlerXtMix8A, "7530" },
            { ENetDeviceType.ButlerXt428DSwitchBase, "1234" },
            { ENetDeviceType.ButlerXtExtReceiver512KSuite, "3456" },
            { ENetDeviceType.ButlerXtRs232, "enet" }
        };

        /// <summary>
        /// Shared by all instances; the static handler rewrites it and IsAvailable reads it.
        /// </summary>
        private static readonly List<IPAddress> ourInterfaceAdresses = new List<IPAddress>();

        static LiveENet2InterfaceLegacy()
        {
            ExtendedNetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            // Called once at type initialization so the address list is filled before the first
            // network change event.
            OnNetworkAddressChanged(null, null);
        }

        public LiveENet2InterfaceLegacy(IDevicesManager owner, RemoteENet2DeviceLegacy device) :
            base(owner, device, LiveDeviceType.ENet2Legacy)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // The MAC is fixed at construction, and RepresentsInternal compares against it, so a
            // device passed later to SetDevice does not change it.
            Identifier = device.Mac;

            SetDevice(device);
        }

        public override bool IsAvailable
        {
            get
            {
                // Any device that is not a RemoteENet2Device counts as unavailable.
                if (Device is RemoteENet2Device classicDevice)
                {
                    var connectedTo = classicDevice.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationLegacy.ConnectedToIpAddressProperty);
                    return classicDevice.Available && classicDevice.CanUseIp && (connectedTo == null || IPAddress.Any.Equals(connectedTo) || ourInterfaceAdresses.Contains(connectedTo));
                }
                return false;
            }
        }

        public event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived;

        public override bool SupportsFileUpload() => true;

        public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out VersionNo newerVersion)
        {
            isCriticalUpdate = false;
            newerVersion = VersionNo.Empty;

            IVersionNo currentVersion;
            ENetDeviceInfoButlerXtRunlevel runlevel;
            if (Device is RemoteENet2Device classicDevice)
            {
                currentVersion = classicDevice.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationLegacy.SoftwareVersionProperty);
                runlevel = classicDevice.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty);
            }
            else
                return false;

            // Version lookup uses SymplHardwareType.None because this generation has no Sympl
            // hardware type.
            var hasFirmwareUpdate = ENetUpdates.HasUpdate(ENetDeviceType, SymplHardwareType.None, currentVersion, out isCriticalUpdate, out newerVersion);

            // Check if the current firmware *need* to be upgraded.
            if (hasFirmwareUpdate)
            {
                // When a newer version exists, it is reported in any runlevel, but it is never
                // marked critical while the device is in bootloader.
                isCriticalUpdate &= runlevel != ENetDeviceInfoButlerXtRunlevel.Bootloader; // Not critical in bootloader.
                return true; // Newer version available, in any runlevel.
            }

            // With no newer version, nothing is critical, and an update is reported only for a
            // device in bootloader, with newerVersion left empty.
            isCriticalUpdate = false;

            return runlevel == ENetDeviceInfoButlerXtRunlevel.Bootloader;
        }

        public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
        {
            IVersionNo currentVersion;
            ENetDeviceInfoButlerXtRunlevel runlevel;
            if (Device is RemoteENet2Device classicDevice)
            {
                currentVersion = classicDevice.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationLegacy.SoftwareVersionProperty);
                runlevel = classicDevice.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty);
            }
            else
                return false;

            // If bootloader, the firmware will be updated anyway.
            if (ignorePreviousVersion || runlevel == ENetDeviceInfoButlerXtRunlevel.Bootloader || ENetUpdates.HasUpdate(ENetDeviceType, SymplHardwareType.None, currentVersion, out _, out _))
            {
                // The firmware is disposed when this block exits, so the upload must hold what it
                // needs before then.
                using (var newFirmware = ENetUpdates.GetFirmware(ENetDeviceType, SymplHardwareType.None, currentVersion))
                    if (newFirmware != null)
                        return EnqueueFirmwareUpload(token, "Device firmware.bin", retryOnError, newFirmware, true);
            }

            return false;
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Writes the MAC onto the device's Ethernet bus interface; if the lookup returns null,
            // nothing is written.
            systemDevice.FindSoleInterface(EthernetBusInterface.Type)?.SetAttributeValue(EthernetBusInterface.AttributeMac, Identifier);
        }

        public override void RemoveSystemDevice()
        {
            // Nothing.
        }

        protected override ENetFileTransfer CreateFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel,
            bool retryOnError, byte[] data, int initialWaitTime)
        {
            // Yields no transfer when the current device is not the legacy type.
            var remoteDevice = Device as RemoteENet2DeviceLegacy;
            if (remoteDevice == null)
                return null;

            var upload = new ENet2FileTransferLegacy(remoteDevice, token, displayName, fileName, requiredRunlevel, retryOnError, data, initialWaitTime);
            return upload;
        }

        protected override string GetFirmwarePassword()
        {
            // The lookup key is the device type, not a hardware type as in the Sympl class.
            if (!Passwords.TryGetValue(ENetDeviceType, out var busPassword))
                return null;

            return busPassword;
        }

        public void SetDevice(RemoteENet2DeviceLegacy device)
        {
            // Passing the current device again returns early, so its handlers are not attached
            // twice.
            if (device == Device)
                return;

            // The old device's handlers are removed before the base swaps devices, so it stops
            // raising events into this interface.
            if (Device is RemoteENet2DeviceLegacy currentDevice)
            {
                currentDevice.ConnectedToChanged -= OnConnectedToChanged;
                currentDevice.DeviceConfiguration.Changed -= OnDeviceConfigChanged;
                currentDevice.ENet2MessageReceived -= OnENet2MessageReceived;
            }

            base.SetDevice(device);

            if (device != null)
            {
                device.ConnectedToChanged += OnConnectedToChanged;
                device.DeviceConfiguration.Changed += OnDeviceConfigChanged;
                device.ENet2MessageReceived += OnENet2MessageReceived;
            }
        }

        public override bool RepresentsInternal(RemoteENetDevice device)
        {
            // Matches on MAC alone; the device type is not compared.
            return Identifier.Equals(device.Mac);
        }

        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => (a.NetworkInterfaceType == NetworkInterfaceType.Ethernet || a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
                a.OperationalStatus == OperationalStatus.Up);
            // The list is cleared and rebuilt from scratch, so addresses of adapters that went
            // down drop out.
            ourInterfaceAdresses.Clear();
            foreach (var networkInterface in networkInterfaces)
            {
                foreach (var info in ENetPort.GetIPv4Info(networkInterface))
                {
                    // Item1 of each IPv4 entry is the address that IsAvailable compares against.
                    ourInterfaceAdresses.Add(info.Item1);
                }
            }
        }

        private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            // Re-raised with this interface as the sender, so subscribers do not see the remote
            // device object.
            ENet2MessageReceived?.Invoke(this, e);
        }

        private string lastName = "";

        private void OnDeviceConfigChanged(object sender, EventArgs e)
        {
            // Fires only when the name really changes; because lastName starts empty, the first
            // configuration change fires unless the name is still empty.
            if (String.Compare(lastName, Name, StringComparison.InvariantCulture) != 0) /* Not == */
            {
                OnDeviceNameChanged(new ValueChangedEventArgs<string>(lastName, Name));
                lastName = Name;
            }
        }

        private void OnConnectedToChanged(object sender, ENetDeviceConnectedToChangedEventArgs e)
        {
            // A new connection target can change the result of IsAvailable, so availability
            // listeners are notified.
            OnIsAvailableChanged(e);
        }

        protected override void OnIsMutedChanged(bool mute)
        {
            base.OnIsMutedChanged(mute);
            // Forwards the mute state to the remote device after the base handling has run.
            Device.IsMuted = mute;
        }
    }
}
