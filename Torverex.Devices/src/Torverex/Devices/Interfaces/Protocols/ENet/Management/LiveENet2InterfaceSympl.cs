using Torverex.Base.Net;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Description;
using Torverex.Devices.Network;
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
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Live interface for a newer-generation device, keyed by its hardware unique id and hardware
    /// type; also builds a model-specific configuration object once a system device is assigned.
    /// </summary>
    public sealed class LiveENet2InterfaceSympl : LiveENetInterface<Guid>, ILiveENet2InterfaceSympl
    {
        /// <summary>
        /// Upload passwords per hardware type; a type not listed yields a null password.
        /// </summary>
        private static readonly Dictionary<SymplHardwareType, string> Passwords = new Dictionary<SymplHardwareType, string>
        {
            // The DALI and DMX entries of the list below under the names of this version's
            // SymplHardwareType.
            { SymplHardwareType.Dali, "enet" },
            { SymplHardwareType.Dmx, "enet" },
#if HARDWARE_TYPES_OF_ANOTHER_VERSION
            // Hardware types of another version, which the SymplHardwareType of this version does
            // not have.
            { SymplHardwareType.SymplDi, "enet" },
            { SymplHardwareType.SymplDi8In, "enet" },
            { SymplHardwareType.SymplDiSw, "enet" },
            { SymplHardwareType.SymplController, "enet" },
            { SymplHardwareType.SymplDali, "enet" },
            { SymplHardwareType.DaliHighVoltage, "enet" },
            { SymplHardwareType.DaliHighVoltageRev4, "enet" },
            { SymplHardwareType.Dali2, "enet" },
            { SymplHardwareType.SymplDmx, "enet" },
            { SymplHardwareType.SymplMdmx, "enet" },
            { SymplHardwareType.SymplMdmxPico, "enet" },
            { SymplHardwareType.OctanSs1, "enet" },
            { SymplHardwareType.TWall, "enet" },
            { SymplHardwareType.TRemote, "enet" },
            { SymplHardwareType.TWallHw02, "enet" },
            { SymplHardwareType.TRemoteHw02, "enet" },
#endif
        };

        /// <summary>
        /// Configuration class per hardware type; types not listed fall back to SymplGeneric. Each
        /// type needs a constructor taking (this interface, SystemDevice, device configuration), or
        /// Activator.CreateInstance throws.
        /// </summary>
        private static readonly Dictionary<SymplHardwareType, Type> ConfigurationTypes = new Dictionary<SymplHardwareType, Type>
        {
            // The DALI and DMX entries of the list below under the names of this version's
            // SymplHardwareType and configuration adapters.
            { SymplHardwareType.Dali, typeof(SymplDaliConfigurationAdapter) },
            { SymplHardwareType.Dmx, typeof(SymplConfigurationAdapterDmx) },
#if HARDWARE_TYPES_OF_ANOTHER_VERSION
            // Hardware types of another version, which the SymplHardwareType of this version does
            // not have; SymplDiConfiguration, SymplDiSwConfiguration and
            // SymplControllerConfiguration exist nowhere.
            { SymplHardwareType.SymplDi, typeof(SymplDiConfiguration) },
            { SymplHardwareType.SymplDiSw, typeof(SymplDiSwConfiguration) },
            { SymplHardwareType.SymplController, typeof(SymplControllerConfiguration) },
            { SymplHardwareType.SymplDali, typeof(SymplDaliConfigurationAdapter) },
            { SymplHardwareType.SymplDmx, typeof(SymplDmxConfiguration) },
            { SymplHardwareType.TWall, typeof(SymplDiSwConfiguration) },
            { SymplHardwareType.TRemote, typeof(SymplDiSwConfiguration) },
            { SymplHardwareType.TWallHw02, typeof(SymplDiSwConfiguration) },
            { SymplHardwareType.TRemoteHw02, typeof(SymplDiSwConfiguration) },
            { SymplHardwareType.SymplMdmx , typeof(SymplDmxConfiguration) },
            { SymplHardwareType.SymplMdmxPico , typeof(SymplDmxConfiguration) },
            { SymplHardwareType.OctanSs1 , typeof(SymplDmxConfiguration) },
            { SymplHardwareType.SymplDi8In , typeof(SymplDiSwConfiguration) },
#endif
        };

        /// <summary>
        /// Shared by all instances and separate from the list kept by the legacy class.
        /// </summary>
        private static readonly List<IPAddress> ourInterfaceAdresses = new List<IPAddress>();

        private SystemDevice ourSystemDevice;

        private readonly SymplHardwareType hardwareType;

        static LiveENet2InterfaceSympl()
        {
            ExtendedNetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            // Called once at type initialization so the address list is filled before the first
            // network change event.
            OnNetworkAddressChanged(null, null);
        }

        public LiveENet2InterfaceSympl(IDevicesManager owner, RemoteENet2DeviceSympl device) :
            base(owner, device, LiveDeviceType.ENet2Sympl)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // Hardware type is fixed at construction, so later devices passed to SetDevice are
            // matched against this value.
            hardwareType = device.SymplHardwareType;

            Identifier = device.HardwareUniqueId;

            SetDevice(device);
        }

        public SymplHardwareType HardwareType
        {
            get { return hardwareType; }
        }

        public override bool IsAvailable
        {
            get
            {
                if (Device is RemoteENet2Device classicDevice)
                {
                    var connectedTo = classicDevice.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.ConnectedToIpAddressProperty);
                    return classicDevice.Available && classicDevice.CanUseIp &&
                        (connectedTo == null || IPAddress.Any.Equals(connectedTo) || ourInterfaceAdresses.Contains(connectedTo));
                }
                return false;
            }
        }

        public event EventHandler<ENet2MessageReceivedEventArgs> MessageReceived;

        public override bool SupportsFileUpload() => true;

        public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out VersionNo newerVersion)
        {
            isCriticalUpdate = false;
            newerVersion = VersionNo.Empty;

            IVersionNo currentVersion;
            ECubeRunlevel runlevel;
            if (Device is RemoteENet2Device classicDevice)
            {
                currentVersion = classicDevice.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationSympl.SoftwareVersionProperty);
                runlevel = classicDevice.DeviceConfiguration.GetPropertyValue<ECubeRunlevel>(ENet2DeviceConfigurationSympl.RunlevelProperty);
            }
            else
                return false;

            // A device in bootloader always reports an update; isCriticalUpdate stays false and
            // newerVersion stays empty in that case.
            if (runlevel == ECubeRunlevel.Bootloader) // Bootloader requires an update.
                return true;

            return ENetUpdates.HasUpdate(ENetDeviceType, HardwareType, currentVersion, out isCriticalUpdate, out newerVersion);
        }

        public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
        {
            IVersionNo currentVersion;
            ECubeRunlevel runlevel;
            if (Device is RemoteENet2Device classicDevice)
            {
                currentVersion = classicDevice.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationSympl.SoftwareVersionProperty);
                runlevel = classicDevice.DeviceConfiguration.GetPropertyValue<ECubeRunlevel>(ENet2DeviceConfigurationSympl.RunlevelProperty);
            }
            else
                return false;

            // If bootloader, the firmware will be updated anyway.
            if (ignorePreviousVersion || runlevel == ECubeRunlevel.Bootloader ||
                ENetUpdates.HasUpdate(ENetDeviceType, HardwareType, currentVersion, out _, out _))
            {
                // Disposed when this block exits, so the upload must hold what it needs before
                // then.
                using (var newFirmware = ENetUpdates.GetFirmware(ENetDeviceType, HardwareType, currentVersion))
                    if (newFirmware != null)
                        return EnqueueFirmwareUpload(token, "Device firmware.fw", retryOnError, newFirmware, true);
            }

            return false;
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            systemDevice.FindSoleInterface(SymplBusInterface.Type)?.SetAttributeValue(SymplBusInterface.AttributeUniqueId, Identifier);
            // The cast throws for any ISystemDevice that is not a SystemDevice. The stored device
            // is what UpdateDeviceConfiguration needs to build a configuration.
            ourSystemDevice = (SystemDevice)systemDevice;
            UpdateDeviceConfiguration(); // Re-create the configuration object.
        }

        public override void RemoveSystemDevice()
        {
            ourSystemDevice = null;
            // With no system device, the rebuild attaches a null configuration, which detaches the
            // model-specific one.
            UpdateDeviceConfiguration(); // Re-create the configuration object.
        }

        protected override void OnIsConnectedChanged(bool isConnected)
        {
            // Nothing is done on disconnect; the configuration is rebuilt only when the device
            // connects.
            if (isConnected)
                UpdateDeviceConfiguration(); // Re-create the configuration object.
        }

        protected override void OnIsMutedChanged(bool mute)
        {
            base.OnIsMutedChanged(mute);
            Device.IsMuted = mute;
        }

        protected override ENetFileTransfer CreateFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel,
            bool retryOnError, byte[] data, int initialWaitTime)
        {
            var remoteDevice = Device as RemoteENet2DeviceSympl;
            if (remoteDevice == null)
                return null;

            var upload = new ENet2FileTransferSympl(remoteDevice, token, displayName, fileName, requiredRunlevel, retryOnError, data, initialWaitTime);
            return upload;
        }

        protected override string GetFirmwarePassword()
        {
            if (!Passwords.TryGetValue(HardwareType, out var busPassword))
                return null;

            return busPassword;
        }

        public void SetDevice(RemoteENet2DeviceSympl device)
        {
            if (device == Device)
                return;

            if (Device is RemoteENet2DeviceSympl deviceSympl)
            {
                ((ENet2DeviceConfigurationSympl)deviceSympl.DeviceConfiguration).SetAdapter(null);
                deviceSympl.ConnectedToChanged -= OnConnectedToChanged;
                deviceSympl.DeviceConfiguration.Changed -= OnDeviceConfigChanged;
                deviceSympl.ENet2MessageReceived -= OnENet2MessageReceived;
            }

            base.SetDevice(device);

            if (device != null)
            {
                device.ConnectedToChanged += OnConnectedToChanged;
                device.DeviceConfiguration.Changed += OnDeviceConfigChanged;
                device.ENet2MessageReceived += OnENet2MessageReceived;
            }
        }

        void ILiveENet2InterfaceSympl.SetDevice(IRemoteENet2DeviceSympl device)
        {
            SetDevice((RemoteENet2DeviceSympl)device);
        }

        public override bool RepresentsInternal(RemoteENetDevice device)
        {
            if (!(device is RemoteENet2DeviceSympl remote2Device))
                return false;

            // Both id and hardware type must match, so one unique id reported under a different
            // type counts as a different device.
            return Identifier.Equals(remote2Device.HardwareUniqueId) && HardwareType == remote2Device.SymplHardwareType;
        }

        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => (a.NetworkInterfaceType == NetworkInterfaceType.Ethernet || a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
                a.OperationalStatus == OperationalStatus.Up);
            ourInterfaceAdresses.Clear();
            foreach (var networkInterface in networkInterfaces)
            {
                foreach (var info in ENetPort.GetIPv4Info(networkInterface))
                {
                    ourInterfaceAdresses.Add(info.Item1);
                }
            }
        }

        private void UpdateDeviceConfiguration()
        {
            if (Device is RemoteENet2DeviceSympl remoteDeviceSympl)
            {
                ISymplConfigurationAdapter symplConfiguration = null;
                // Without an assigned system device, no configuration object is built and null is
                // attached.
                if (ourSystemDevice != null)
                {
                    if (!ConfigurationTypes.TryGetValue(HardwareType, out var type))
                        type = typeof(SymplConfigurationAdapterGeneric);

                    // The `as` cast yields null if the mapped type is not a
                    // SymplDeviceConfiguration, which silently leaves the device without a
                    // configuration.
                    symplConfiguration = Activator.CreateInstance(type, this, ourSystemDevice, remoteDeviceSympl.DeviceConfiguration) as ISymplConfigurationAdapter;
                }

                ((ENet2DeviceConfigurationSympl)remoteDeviceSympl.DeviceConfiguration).SetAdapter(symplConfiguration);
            }
        }

        private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        private string lastName = "";

        private void OnDeviceConfigChanged(object sender, EventArgs e)
        {
            // Fires only on a real name change; the first config change always fires because
            // lastName starts as an empty string.
            if (String.Compare(lastName, Name, StringComparison.InvariantCulture) != 0) /* Not == */
            {
                OnDeviceNameChanged(new ValueChangedEventArgs<string>(lastName, Name));
                lastName = Name;
            }
        }

        private void OnConnectedToChanged(object sender, ENetDeviceConnectedToChangedEventArgs e)
        {
            OnIsAvailableChanged(e);
        }
    }
}
