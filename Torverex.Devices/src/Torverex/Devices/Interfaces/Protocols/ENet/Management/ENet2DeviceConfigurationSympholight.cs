/*
 * Presents one ENet 2.0 Sympholight device as a set of named, typed properties. Each value comes
 * from the device info message passed to the constructor and to UpdateCurrentState. Editable
 * settings can be written only while a RemoteControlClient is attached. StartSaveConfiguration
 * hands the whole configuration to that client. The dirty flags of edited settings are cleared
 * only when the client raises ConfigurationUpdated, NameUpdated or NetworkUpdated. Each of those
 * events clears its own group of properties.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.RemoteControl;
using DeviceConfiguration = Torverex.Base.Devices.DeviceConfiguration;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Implements the <see cref="DeviceConfiguration"/> interface for ENet 2.0 Sympholight devices.
    /// </summary>
    public sealed class ENet2DeviceConfigurationSympholight : DeviceConfiguration
    {
        /// <summary>
        /// The ReadOnly descriptors from here on hold identity, version and status values. They
        /// change only through UpdateCurrentState. Each descriptor's default applies until that
        /// first runs, and IPAddress.None or null mark values not yet received.
        /// </summary>
        public static readonly PropertyDescriptor<IPAddress> IpAddressProperty =
            new PropertyDescriptor<IPAddress>("IpAddress", PropertyAccess.ReadOnly, false, "IP Address", IPAddress.None);

        public static readonly PropertyDescriptor<IPAddress> SubnetMaskProperty =
            new PropertyDescriptor<IPAddress>("SubnetMask", PropertyAccess.ReadOnly, false, "Subnet Mask", IPAddress.None);

        public static readonly PropertyDescriptor<PhysicalAddress> MacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>("MacAddress", PropertyAccess.ReadOnly, false, "MAC Address", PhysicalAddress.None);

        public static readonly PropertyDescriptor<IVersionNo> SoftwareVersionProperty =
            new PropertyDescriptor<IVersionNo>("SoftwareVersion", PropertyAccess.ReadOnly, false, "Software version", null);

        public static readonly PropertyDescriptor<IVersionNo> HardwareVersionProperty =
            new PropertyDescriptor<IVersionNo>("HardwareVersion", PropertyAccess.ReadOnly, false, "Hardware version", null);

        /// <summary>
        /// Unlike most keys here, this key contains a space, as do both temperature keys. Any
        /// lookup by name must use the string exactly as written.
        /// </summary>
        public static readonly PropertyDescriptor<SympholightHardwareBase> HardwareBaseProperty =
            new PropertyDescriptor<SympholightHardwareBase>("Hardware Base", PropertyAccess.ReadOnly, false, "Hardware base", SympholightHardwareBase.Unknown);

        public static readonly PropertyDescriptor<ENetTemperature> CoreTemperatureProperty =
            new PropertyDescriptor<ENetTemperature>("Core Temperature", PropertyAccess.ReadOnly, false, "Core Temperature", null);

        public static readonly PropertyDescriptor<ENetTemperature> ChassisTemperatureProperty =
            new PropertyDescriptor<ENetTemperature>("Chassis Temperature", PropertyAccess.ReadOnly, false, "Chassis Temperature", null);

        public static readonly PropertyDescriptor<ENetSympholightSystemStatus> SystemStatusProperty =
            new PropertyDescriptor<ENetSympholightSystemStatus>("SystemStatus", PropertyAccess.ReadOnly, false, "System Status", ENetSympholightSystemStatus.Normal);

        /// <summary>
        /// The key is InstanceId, but the label shown to users is "Show ID". Guid.Empty is the
        /// placeholder until the device reports a value.
        /// </summary>
        public static readonly PropertyDescriptor<Guid> InstanceIdProperty =
            new PropertyDescriptor<Guid>("InstanceId", PropertyAccess.ReadOnly, false, "Show ID", Guid.Empty);

        public static readonly PropertyDescriptor<ushort> ConfigurationServerPortProperty =
            new PropertyDescriptor<ushort>("ConfigurationServerPort", PropertyAccess.ReadOnly, false, "HTTP configuration server port", 0);

        public static readonly PropertyDescriptor<string> ShowNameProperty =
            new PropertyDescriptor<string>("ShowName", PropertyAccess.ReadOnly, false, "Show name", null);

        public static readonly PropertyDescriptor<DateTime> ShowTimestampProperty =
            new PropertyDescriptor<DateTime>("ShowTimestamp", PropertyAccess.ReadOnly, false, "Show timestamp", DateTime.MinValue);

        /// <summary>
        /// The five ReadWrite general settings start here: engine FPS, auto-restore, node
        /// replacement, log file age and time zone. Their dirty flags are cleared together by
        /// RemoteControlClientUpdated. A default such as 30 FPS shows only until the device reports
        /// its own value.
        /// </summary>
        public static readonly PropertyDescriptor<int> EngineFpsProperty =
            new PropertyDescriptor<int>("EngineFps", PropertyAccess.ReadWrite, false, "Engine FPS", 30);

        public static readonly PropertyDescriptor<bool> AutoRestoreShowProperty =
            new PropertyDescriptor<bool>("AutoRestoreShow", PropertyAccess.ReadWrite, false, "Automatically restore show", false);

        public static readonly PropertyDescriptor<bool> AutomaticNodeReplacementModeProperty =
            new PropertyDescriptor<bool>("AutomaticNodeReplacementMode", PropertyAccess.ReadWrite, false, "Automatically replace nodes", false);

        public static readonly PropertyDescriptor<short> MaximumLogFileAgeProperty =
            new PropertyDescriptor<short>("MaximumLogFileAge", PropertyAccess.ReadWrite, false, "Maximum log file age", 90);

        /// <summary>
        /// UTC is only the default. UpdateCurrentState replaces it with whatever the provider
        /// returns for the device's time zone index.
        /// </summary>
        public static readonly PropertyDescriptor<TimeZoneInfo> TimezoneProperty =
            new PropertyDescriptor<TimeZoneInfo>("Timezone", PropertyAccess.ReadWrite, false, "Timezone", TimeZoneInfo.Utc);

        /// <summary>
        /// Read-only even though it sits next to the editable time zone. It mirrors the clock value
        /// carried in the device info.
        /// </summary>
        public static readonly PropertyDescriptor<DateTime> DateTimeProperty =
           new PropertyDescriptor<DateTime>("DateTime", PropertyAccess.ReadOnly, false, "Date/Time", DateTime.MinValue);

        /// <summary>
        /// The network port descriptors are ReadWrite, but only NetworkUpdated clears their dirty
        /// flags.
        /// </summary>
        public static readonly PropertyDescriptor<NetworkPortConfiguration> NetworkPort1ConfigurationProperty =
           new PropertyDescriptor<NetworkPortConfiguration>("NetworkPort1Configuration", PropertyAccess.ReadWrite, false, "Network 1 configuration", NetworkPortConfiguration.Static);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1IpAddressProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort1IpAddress", PropertyAccess.ReadWrite, false, "Network 1 IP address", IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1SubnetMaskProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort1SubnetMask", PropertyAccess.ReadWrite, false, "Network 1 subnet mask", IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1GatewayProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort1Gateway", PropertyAccess.ReadWrite, false, "Network 1 gateway", IPAddress.None);

        /// <summary>
        /// Port 2 has the same four settings as port 1. Both sets are cleared together by
        /// RemoteControlClientUpdatedNetworkSettings.
        /// </summary>
        public static readonly PropertyDescriptor<NetworkPortConfiguration> NetworkPort2ConfigurationProperty =
           new PropertyDescriptor<NetworkPortConfiguration>("NetworkPort2Configuration", PropertyAccess.ReadWrite, false, "Network 2 configuration", NetworkPortConfiguration.Static);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2IpAddressProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort2IpAddress", PropertyAccess.ReadWrite, false, "Network 2 IP address", IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2SubnetMaskProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort2SubnetMask", PropertyAccess.ReadWrite, false, "Network 2 subnet mask", IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2GatewayProperty =
           new PropertyDescriptor<IPAddress>("NetworkPort2Gateway", PropertyAccess.ReadWrite, false, "Network 2 gateway", IPAddress.None);

        /// <summary>
        /// The remaining descriptors are read-only runtime status: performance, backup pairing,
        /// controller counts and mute state.
        /// </summary>
        public static readonly PropertyDescriptor<uint> PerformanceIndexProperty =
           new PropertyDescriptor<uint>("PerformanceIndex", PropertyAccess.ReadOnly, false, "Performance index", 0);

        public static readonly PropertyDescriptor<bool> BackupEnabledProperty =
           new PropertyDescriptor<bool>("BackupEnabled", PropertyAccess.ReadOnly, false, "Backup enabled", false);

        public static readonly PropertyDescriptor<IPAddress> BackupPartnerAddressProperty =
           new PropertyDescriptor<IPAddress>("BackupPartnerAddress", PropertyAccess.ReadOnly, false, "Backup partner address", IPAddress.None);

        public static readonly PropertyDescriptor<int> ControllersInShowProperty =
           new PropertyDescriptor<int>("ControllersInShow", PropertyAccess.ReadOnly, false, "Controllers in show", 0);

        public static readonly PropertyDescriptor<int> ConnectedControllersProperty =
           new PropertyDescriptor<int>("ConnectedControllers", PropertyAccess.ReadOnly, false, "Connected controllers", 0);

        public static readonly PropertyDescriptor<bool> IsMutedProperty =
           new PropertyDescriptor<bool>("IsMuted", PropertyAccess.ReadOnly, false, "Show is muted", false);

        /// <summary>
        /// Used in two places: to map the device's time zone index in UpdateCurrentState, and as an
        /// argument to SetConfiguration when saving. The constructor does not null-check it, but
        /// UpdateCurrentState calls it during construction, so a null provider fails there.
        /// </summary>
        private readonly IDateTimeProvider dateTimeProvider;

        /// <summary>
        /// Backing field for RemoteControlClient. Keep it private so that every change goes through
        /// the setter, which moves the event subscriptions.
        /// </summary>
        private RemoteControlClient remoteControlClient;

        /// <summary>
        /// Gets the last <see cref="ENetDeviceInfo"/> received.
        /// </summary>
        internal ENetDeviceInfo CurrentDeviceInfoMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Only deviceInfo is checked for null, and the check comes before anything is registered.
        /// Every descriptor is registered first, and then the initial device info fills in all
        /// their values.
        /// </summary>
        internal ENet2DeviceConfigurationSympholight(ENetDeviceInfoSympholight deviceInfo, IDateTimeProvider dateTimeProvider, StringPropertyDescriptor name)
            : base(name)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            this.dateTimeProvider = dateTimeProvider;

            // NameProperty is not declared in this class. It is registered here so that
            // UpdateCurrentState can set it and RemoteControlClientSaved can clear its dirty flag.
            this.RegisterProperty(NameProperty);

            this.RegisterProperty(IpAddressProperty);
            this.RegisterProperty(SubnetMaskProperty);
            this.RegisterProperty(MacAddressProperty);
            this.RegisterProperty(SoftwareVersionProperty);
            this.RegisterProperty(HardwareVersionProperty);
            this.RegisterProperty(HardwareBaseProperty);
            this.RegisterProperty(CoreTemperatureProperty);
            this.RegisterProperty(ChassisTemperatureProperty);
            this.RegisterProperty(SystemStatusProperty);
            this.RegisterProperty(InstanceIdProperty);
            this.RegisterProperty(ConfigurationServerPortProperty);
            this.RegisterProperty(ShowNameProperty);
            this.RegisterProperty(ShowTimestampProperty);
            this.RegisterProperty(EngineFpsProperty);
            this.RegisterProperty(AutoRestoreShowProperty);
            this.RegisterProperty(AutomaticNodeReplacementModeProperty);
            this.RegisterProperty(MaximumLogFileAgeProperty);
            this.RegisterProperty(TimezoneProperty);
            this.RegisterProperty(DateTimeProperty);

            this.RegisterProperty(NetworkPort1ConfigurationProperty);
            this.RegisterProperty(NetworkPort1IpAddressProperty);
            this.RegisterProperty(NetworkPort1SubnetMaskProperty);
            this.RegisterProperty(NetworkPort1GatewayProperty);

            this.RegisterProperty(NetworkPort2ConfigurationProperty);
            this.RegisterProperty(NetworkPort2IpAddressProperty);
            this.RegisterProperty(NetworkPort2SubnetMaskProperty);
            this.RegisterProperty(NetworkPort2GatewayProperty);

            this.RegisterProperty(PerformanceIndexProperty);
            this.RegisterProperty(BackupEnabledProperty);
            this.RegisterProperty(BackupPartnerAddressProperty);
            this.RegisterProperty(ControllersInShowProperty);
            this.RegisterProperty(ConnectedControllersProperty);
            this.RegisterProperty(IsMutedProperty);

            this.UpdateCurrentState(deviceInfo);
        }

        /// <summary>
        /// Gets or sets the current <see cref="RemoteControlClient"/>.
        /// </summary>
        internal RemoteControlClient RemoteControlClient
        {
            get => remoteControlClient;
            set
            {
                // Null is a valid value. Assigning null detaches the current client and leaves no
                // subscriptions, after which CanWrite reports every property as not writable.
                if (remoteControlClient != null)
                {
                    // Detach the previous client before replacing it. Otherwise its ConfigurationUpdated,
                    // NameUpdated and NetworkUpdated events would keep clearing dirty flags on this
                    // configuration. Because the handlers are always removed before they are
                    // added, assigning the same client twice still leaves one subscription per
                    // event.
                    remoteControlClient.ConfigurationUpdated -= RemoteControlClientUpdated;
                    remoteControlClient.NameUpdated -= RemoteControlClientSaved;
                    remoteControlClient.NetworkUpdated -= RemoteControlClientUpdatedNetworkSettings;
                }

                remoteControlClient = value;

                if (remoteControlClient != null)
                {
                    remoteControlClient.ConfigurationUpdated += RemoteControlClientUpdated;
                    remoteControlClient.NameUpdated += RemoteControlClientSaved;
                    remoteControlClient.NetworkUpdated += RemoteControlClientUpdatedNetworkSettings;
                }
            }
        }

        /// <summary>
        /// Writing needs two things: the base rules must allow it, and a client must be attached.
        /// For example, EngineFps is ReadWrite, yet CanWrite returns false for it while
        /// RemoteControlClient is null. ReadOnly descriptors such as IpAddress stay unwritable
        /// either way.
        /// </summary>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            return base.CanWrite(descriptor) && RemoteControlClient != null;
        }

        /// <summary>
        /// With no client attached, this does nothing and raises no error. Saving does not clear
        /// dirty flags here; they stay set until the client raises the matching update events.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            this.RemoteControlClient?.SetConfiguration(this, this.dateTimeProvider);
        }

        /// <summary>
        /// Sets a suggested password for the remote control client.
        /// </summary>
        /// <param name="password">The suggested password.</param>
        public void SuggestPassword(string password)
        {
            // Like SetPassword below, this is silently skipped when no client is attached.
            this.RemoteControlClient?.SuggestPassword(password);
        }

        /// <summary>
        /// Sets the password for the remote control.
        /// </summary>
        /// <param name="password">The new password for the device</param>
        public void SetPassword(string password)
        {
            this.RemoteControlClient?.SetPassword(password);
        }

        /// <summary>
        /// Overwrites every registered property, editable ones included, with the values in the
        /// message. The message is also kept as CurrentDeviceInfoMessage. It is stored before any
        /// member is read, so a null argument is stored and then throws NullReferenceException when
        /// DeviceNameUnicode is read.
        /// </summary>
        internal void UpdateCurrentState(ENetDeviceInfoSympholight inDeviceInfo)
        {
            CurrentDeviceInfoMessage = inDeviceInfo;

            this.SetPropertyValueInternal(NameProperty, inDeviceInfo.DeviceNameUnicode);

            // ManagedAddress and PhysicalAddress unwrap the protocol's address types into the
            // framework types that the descriptors hold. The same applies to .DateTime on the
            // timestamp fields below.
            this.SetPropertyValueInternal(IpAddressProperty, inDeviceInfo.AddressIpSender.ManagedAddress);
            this.SetPropertyValueInternal(SubnetMaskProperty, inDeviceInfo.IpSubNetMaskSender.ManagedAddress);
            this.SetPropertyValueInternal(MacAddressProperty, inDeviceInfo.AddressMacSender.PhysicalAddress);
            this.SetPropertyValueInternal(SoftwareVersionProperty, inDeviceInfo.VersionSoftware);
            this.SetPropertyValueInternal(HardwareVersionProperty, inDeviceInfo.VersionHardware);
            this.SetPropertyValueInternal(HardwareBaseProperty, inDeviceInfo.HardwareBase);
            this.SetPropertyValueInternal(CoreTemperatureProperty, inDeviceInfo.CoreTemperature);
            this.SetPropertyValueInternal(ChassisTemperatureProperty, inDeviceInfo.ChassisTemperature);

            this.SetPropertyValueInternal(SystemStatusProperty, inDeviceInfo.SystemStatus);

            this.SetPropertyValueInternal(InstanceIdProperty, inDeviceInfo.InstanceId);
            this.SetPropertyValueInternal(ConfigurationServerPortProperty, inDeviceInfo.WebserverPort);
            this.SetPropertyValueInternal(ShowNameProperty, inDeviceInfo.ShowName);
            this.SetPropertyValueInternal(ShowTimestampProperty, inDeviceInfo.ShowTimestamp.DateTime);

            this.SetPropertyValueInternal(EngineFpsProperty, inDeviceInfo.EngineFps);
            this.SetPropertyValueInternal(AutoRestoreShowProperty, inDeviceInfo.AutoRestoreShow);
            this.SetPropertyValueInternal(AutomaticNodeReplacementModeProperty, inDeviceInfo.AutomaticNodeReplacementMode);
            this.SetPropertyValueInternal(MaximumLogFileAgeProperty, inDeviceInfo.MaximumLogFileAge);
            // The device reports its time zone as an index, which the provider maps to a
            // TimeZoneInfo.
            this.SetPropertyValueInternal(TimezoneProperty, this.dateTimeProvider.GetTimeZoneInfo(inDeviceInfo.TimezoneIndex));
            this.SetPropertyValueInternal(DateTimeProperty, inDeviceInfo.DateTime.DateTime);

            // Each port's mode and its three addresses are copied as separate properties, so a
            // pending edit to one of them can be replaced by the device's current value here.
            this.SetPropertyValueInternal(NetworkPort1ConfigurationProperty, inDeviceInfo.NetworkPort1Configuration);
            this.SetPropertyValueInternal(NetworkPort1IpAddressProperty, inDeviceInfo.NetworkPort1IpAddress.ManagedAddress);
            this.SetPropertyValueInternal(NetworkPort1SubnetMaskProperty, inDeviceInfo.NetworkPort1SubnetMask.ManagedAddress);
            this.SetPropertyValueInternal(NetworkPort1GatewayProperty, inDeviceInfo.NetworkPort1Gateway.ManagedAddress);

            this.SetPropertyValueInternal(NetworkPort2ConfigurationProperty, inDeviceInfo.NetworkPort2Configuration);
            this.SetPropertyValueInternal(NetworkPort2IpAddressProperty, inDeviceInfo.NetworkPort2IpAddress.ManagedAddress);
            this.SetPropertyValueInternal(NetworkPort2SubnetMaskProperty, inDeviceInfo.NetworkPort2SubnetMask.ManagedAddress);
            this.SetPropertyValueInternal(NetworkPort2GatewayProperty, inDeviceInfo.NetworkPort2Gateway.ManagedAddress);
            // The status values that follow map one to one from the message, with only the backup
            // partner address needing to be unwrapped.
            this.SetPropertyValueInternal(PerformanceIndexProperty, inDeviceInfo.PerformanceIndex);
            this.SetPropertyValueInternal(BackupEnabledProperty, inDeviceInfo.BackupEnabled);
            this.SetPropertyValueInternal(BackupPartnerAddressProperty, inDeviceInfo.BackupPartnerAddress.ManagedAddress);
            this.SetPropertyValueInternal(ControllersInShowProperty, inDeviceInfo.ControllersInShow);
            this.SetPropertyValueInternal(ConnectedControllersProperty, inDeviceInfo.ConnectedControllers);
            this.SetPropertyValueInternal(IsMutedProperty, inDeviceInfo.IsMuted);
        }

        private void RemoteControlClientUpdated(object sender, EventArgs e)
        {
            // ConfigurationUpdated clears only these five general settings. The network port
            // settings are cleared by NetworkUpdated and the name by NameUpdated. When a ReadWrite descriptor
            // is added, it must be added to the handler for the message that confirms it, or it
            // stays dirty forever.
            this.SetPropertyDirtyFlag(MaximumLogFileAgeProperty, false);
            this.SetPropertyDirtyFlag(TimezoneProperty, false);
            this.SetPropertyDirtyFlag(EngineFpsProperty, false);
            this.SetPropertyDirtyFlag(AutoRestoreShowProperty, false);
            this.SetPropertyDirtyFlag(AutomaticNodeReplacementModeProperty, false);
        }

        /// <summary>
        /// Handler for the <see cref="RemoteControlClient.NameUpdated"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void RemoteControlClientSaved(object sender, EventArgs e)
        {
            this.SetPropertyDirtyFlag(NameProperty, false);
        }

        /// <summary>
        /// Handler for the <see cref="RemoteControlClient.NetworkUpdated"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void RemoteControlClientUpdatedNetworkSettings(object sender, EventArgs e)
        {
            this.SetPropertyDirtyFlag(NetworkPort1ConfigurationProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort1IpAddressProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort1SubnetMaskProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort1GatewayProperty, false);

            this.SetPropertyDirtyFlag(NetworkPort2ConfigurationProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort2IpAddressProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort2SubnetMaskProperty, false);
            this.SetPropertyDirtyFlag(NetworkPort2GatewayProperty, false);
        }
    }
}
