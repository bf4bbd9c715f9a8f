using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Settings model for a gateway device. Subclasses add port-specific properties and must take
    /// the same two constructor arguments, because Create builds them through
    /// Activator.CreateInstance.
    /// </summary>
    public class ENet2DeviceConfigurationSympl : DeviceConfiguration
    {
        #region Static members

        /// <summary>
        /// Maps each hardware type to the settings model that Create builds for it. It is filled
        /// once in the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<SymplHardwareType, Type> _deviceConfigurationTypeTable =
            new Dictionary<SymplHardwareType, Type>();

        public static readonly PropertyDescriptor<ENetDeviceType> DeviceType =
            new PropertyDescriptor<ENetDeviceType>("Device type", PropertyAccess.ReadOnly, false, "", ENetDeviceType.None);
        /// <summary>
        /// Only marked writable by CanWrite when the device reports protocol version 0.0.1 or
        /// later.
        /// </summary>
        public static readonly PropertyDescriptor<bool> EnableDhcpProperty =
            new PropertyDescriptor<bool>("Enable DHCP", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.EnableDhcp, true);
        public static readonly PropertyDescriptor<IPAddress> IpAddressProperty =
            new PropertyDescriptor<IPAddress>("IP address", PropertyAccess.ReadWrite, true, AttributeDescriptions.Ip, IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> SubnetMaskProperty =
            new PropertyDescriptor<IPAddress>("Subnet mask", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.SubnetMask, IPAddress.None);
        /// <summary>
        /// The MAC address and the other ReadOnly descriptors below can never be written through
        /// CanWrite, whatever adapter is attached.
        /// </summary>
        public static readonly PropertyDescriptor<PhysicalAddress> MacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>("MAC address", PropertyAccess.ReadOnly, false,
                AttributeDescriptions.Mac, PhysicalAddress.None);
        public static readonly PropertyDescriptor<ushort> PortProperty =
            new PropertyDescriptor<ushort>("Port", PropertyAccess.ReadOnly, false, AttributeDescriptions.GatewayPort, 0);
        /// <summary>
        /// Stays unset when the announcement carries a zero address, so the IPAddress.None default
        /// shows instead of 0.0.0.0.
        /// </summary>
        public static readonly PropertyDescriptor<IPAddress> ConnectedToIpAddressProperty =
            new PropertyDescriptor<IPAddress>("Connected to IP Address", PropertyAccess.ReadOnly, false,
                AttributeDescriptions.ConnectedToIp, IPAddress.None);
        public static readonly PropertyDescriptor<PhysicalAddress> ConnectedToMacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>("Connected to MAC address", PropertyAccess.ReadOnly, false,
                AttributeDescriptions.ConnectedToMac, PhysicalAddress.None);
        public static readonly PropertyDescriptor<IVersionNo> SoftwareVersionProperty =
            new PropertyDescriptor<IVersionNo>("Software version number", PropertyAccess.ReadOnly, false, AttributeDescriptions.SoftwareVersion, default(IVersionNo));
        public static readonly PropertyDescriptor<IVersionNo> HardwareVersionProperty =
            new PropertyDescriptor<IVersionNo>("Hardware version number", PropertyAccess.ReadOnly, false, AttributeDescriptions.HardwareVersion, default(IVersionNo));
        public static readonly PropertyDescriptor<IVersionNo> ProtocolVersionProperty =
            new PropertyDescriptor<IVersionNo>("Protocol version number", PropertyAccess.ReadOnly, false,
                AttributeDescriptions.ProtocolVersion, default(IVersionNo));
        public static readonly PropertyDescriptor<ushort> DeviceGroupIdProperty =
            new PropertyDescriptor<ushort>("Device group ID", PropertyAccess.ReadOnly, false, AttributeDescriptions.DeviceGroup, 0);
        public static readonly PropertyDescriptor<SymplHardwareType> HardwareTypeProperty =
            new PropertyDescriptor<SymplHardwareType>("Hardware type", PropertyAccess.ReadOnly, false, null, SymplHardwareType.None);
        public static readonly PropertyDescriptor<Guid> HardwareUniqueIdProperty =
            new PropertyDescriptor<Guid>("Unique hardware ID", PropertyAccess.ReadOnly, false, null, default(Guid));
        /// <summary>
        /// The default is the boot loader runlevel, so a model not yet filled from an announcement
        /// does not appear to be running.
        /// </summary>
        public static readonly PropertyDescriptor<ECubeRunlevel> RunlevelProperty =
            new PropertyDescriptor<ECubeRunlevel>("ENet device runlevel", PropertyAccess.ReadOnly, false, null, ECubeRunlevel.Bootloader);
        /// <summary>
        /// Null default: a temperature exists only after Initialize copies it from the
        /// announcement.
        /// </summary>
        public static readonly PropertyDescriptor<ENetTemperature> TemperatureProperty =
            new PropertyDescriptor<ENetTemperature>("Temperature", PropertyAccess.ReadOnly, false, AttributeDescriptions.Temperature, null);

        /// <summary>
        /// Each hardware type may appear only once, because Dictionary.Add throws on a duplicate
        /// key and a throwing static constructor makes the whole type unusable.
        /// </summary>
        static ENet2DeviceConfigurationSympl()
        {
            // Table to create device configuration objects from hardware types.
            _deviceConfigurationTypeTable.Add(SymplHardwareType.DmxPro, typeof(ENet2DeviceConfigurationSymplPro));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.Relay, typeof(ENet2DeviceConfigurationSymplRelay));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.Dali, typeof(ENet2DeviceConfigurationSymplDali));
            // The generic type maps to the base class itself, the same fallback that unknown types
            // get.
            _deviceConfigurationTypeTable.Add(SymplHardwareType.None, typeof(ENet2DeviceConfigurationSympl));
#if HARDWARE_TYPES_OF_ANOTHER_VERSION
            // The entries below name hardware types of another version (HWTYPE_*), which the
            // SymplHardwareType of this version does not have, and models of which Revo, DmxDsb,
            // DaliOct and ProExtended exist nowhere; its PRO, RELAY, DALI and GENERIC entries
            // are the four above, under the names of this version.
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DMX_OCT_SYMPL, typeof(ENet2DeviceConfigurationSymplDmxOct));
            // Several hardware revisions and variants share one model; only the revision 4 Pro
            // maps to the extended model.
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DMX_IN_ADV_SYMPL, typeof(ENet2DeviceConfigurationSymplDmxDsb));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DALI_OCT_SYMPL, typeof(ENet2DeviceConfigurationSymplDaliOct));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_REV2_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_PRO_REV2_SYMPL, typeof(ENet2DeviceConfigurationSymplPro));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DMX_OCT_REV2_SYMPL, typeof(ENet2DeviceConfigurationSymplDmxOct));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DMX_QUAD_SYMPL, typeof(ENet2DeviceConfigurationSymplDmxOct));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_DMX_DUO_SYMPL, typeof(ENet2DeviceConfigurationSymplDmxOct));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_REV3_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_PRO_REV3_SYMPL, typeof(ENet2DeviceConfigurationSymplPro));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_PRO_REV4_SYMPL, typeof(ENet2DeviceConfigurationSymplProExtended));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_VARIANT1_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_VARIANT3_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_VARIANT4_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
            _deviceConfigurationTypeTable.Add(SymplHardwareType.HWTYPE_3PORT_VARIANT2_SYMPL, typeof(ENet2DeviceConfigurationSymplRevo));
#endif
        }

        #endregion

        /// <summary>
        /// Builds the settings model that matches the announced hardware type. Types missing from
        /// the table get the base model instead of failing.
        /// </summary>
        internal static ENet2DeviceConfigurationSympl Create(ENetDeviceInfoECube deviceInfo)
        {
            if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

            // The name
            var nameProperty = new StringPropertyDescriptor("Device name", PropertyAccess.ReadWrite, true, AttributeDescriptions.Name,
                String.Empty, 32);

            ENet2DeviceConfigurationSympl device;
            Type deviceType;
            if (_deviceConfigurationTypeTable.TryGetValue(deviceInfo.SymplHardwareType, out deviceType))
            {
                // The type must have a public constructor taking (ENetDeviceInfoECube,
                // StringPropertyDescriptor); otherwise this throws at run time, since the compiler
                // cannot check it.
                device = (ENet2DeviceConfigurationSympl)Activator.CreateInstance(deviceType, deviceInfo, nameProperty);
            }
            else
            {
                device = new ENet2DeviceConfigurationSympl(deviceInfo, nameProperty);
            }
            return device;
        }

        /// <summary>
        /// Uses the same fallback as Create, so callers can predict the model type without building
        /// one.
        /// </summary>
        public static Type GetDeviceConfigurationTypeFromHardwareType(SymplHardwareType hardwareType)
        {
            Type deviceConfigurationType;
            if (!_deviceConfigurationTypeTable.TryGetValue(hardwareType, out deviceConfigurationType))
            {
                deviceConfigurationType = typeof(ENet2DeviceConfigurationSympl);
            }
            return deviceConfigurationType;
        }

        /// <summary>
        /// All properties are registered before Initialize runs, so that every value set there has
        /// a registered descriptor to land on.
        /// </summary>
        public ENet2DeviceConfigurationSympl(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(nameProperty)
        {

            if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

            // Access properties
            RegisterProperty(NameProperty);
            RegisterProperty(DeviceType);
            RegisterProperty(EnableDhcpProperty);
            RegisterProperty(IpAddressProperty);
            RegisterProperty(SubnetMaskProperty);
            RegisterProperty(MacAddressProperty);
            RegisterProperty(PortProperty);
            RegisterProperty(ConnectedToIpAddressProperty);
            RegisterProperty(ConnectedToMacAddressProperty);
            RegisterProperty(SoftwareVersionProperty);
            RegisterProperty(HardwareVersionProperty);
            RegisterProperty(ProtocolVersionProperty);
            RegisterProperty(DeviceGroupIdProperty);
            RegisterProperty(HardwareTypeProperty);
            RegisterProperty(HardwareUniqueIdProperty);
            RegisterProperty(RunlevelProperty);
            RegisterProperty(TemperatureProperty);

            // Initial values
            Initialize(deviceInfo);
        }

        internal ENetDeviceInfoECube CurrentDeviceInfoMessage { get; private set; }

        /// <summary>
        /// Null until SetAdapter is called. While it is null, nothing can be written and saving
        /// does nothing.
        /// </summary>
        internal ISymplConfigurationAdapter ConfigurationAdapter { get;  private set; }

        #region Management container

        /// <summary>
        /// A property is writable only when an adapter is attached and its descriptor allows
        /// writing. DHCP also needs protocol version 0.0.1 or later.
        /// </summary>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // NOTE:
            // AC-253, AC-273, AC-274 - disabling of DHCP re-implemented
            // as work-around for the ENet2
            if (descriptor != null && descriptor == EnableDhcpProperty)
            {
                // Devices with a protocol version below 0.0.1 never report DHCP (see Initialize),
                // so the flag stays locked for them.
                return (CurrentDeviceInfoMessage.ENetVersionNo.CompareTo(new VersionNo(0, 0, 1)) >= 0 &&
                        ConfigurationAdapter != null && (descriptor.PropertyAccess == PropertyAccess.WriteOnly ||
                                                         descriptor.PropertyAccess == PropertyAccess.ReadWrite));
            }

            return (descriptor != null && 
                    ConfigurationAdapter != null && (descriptor.PropertyAccess == PropertyAccess.WriteOnly ||
                                                         descriptor.PropertyAccess == PropertyAccess.ReadWrite));
        }

        /// <summary>
        /// Does nothing without an adapter. Dirty flags are cleared right after the adapter call
        /// returns.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            if (ConfigurationAdapter != null)
            {
                ConfigurationAdapter.StartSaveConfiguration(true);
                OnAfterSaveConfiguration();
            }
        }

        /// <summary>
        /// Clears only the dirty flags of the writable base properties. Subclasses must extend this
        /// for every ReadWrite property they add, or those properties stay dirty after a save.
        /// </summary>
        protected virtual void OnAfterSaveConfiguration()
        {
            SetPropertyDirtyFlag(NameProperty, false);
            SetPropertyDirtyFlag(IpAddressProperty, false);
            SetPropertyDirtyFlag(SubnetMaskProperty, false);
            SetPropertyDirtyFlag(EnableDhcpProperty, false);
        }

        #endregion

        #region Reading hardware info

        /// <summary>
        /// Copies an announcement into the property values and keeps it as
        /// CurrentDeviceInfoMessage, which CanWrite reads for the version check.
        /// </summary>
        internal virtual void Initialize(ENetDeviceInfoECube deviceInfo)
        {
            CurrentDeviceInfoMessage = deviceInfo;

            SetPropertyValueInternal(NameProperty, deviceInfo.DeviceName);
            SetPropertyValueInternal(DeviceType, deviceInfo.DeviceTypeSender);
            SetPropertyValueInternal(IpAddressProperty, deviceInfo.AddressIpSender.ManagedAddress);
            SetPropertyValueInternal(SubnetMaskProperty, deviceInfo.IpSubNetMaskSender.ManagedAddress);
            SetPropertyValueInternal(MacAddressProperty, deviceInfo.AddressMacSender.PhysicalAddress);
            SetPropertyValueInternal(PortProperty, deviceInfo.AnswerToSocketPort);
            // A zero address in the announcement means no connection, so the value is set to null
            // rather than 0.0.0.0.
            SetPropertyValueInternal(ConnectedToIpAddressProperty, deviceInfo.AddressIpConnectedTo.Address == 0 ? null : deviceInfo.AddressIpConnectedTo.ManagedAddress);
            // Likewise, a MAC equal to PhysicalAddress.None is stored as null.
            SetPropertyValueInternal(ConnectedToMacAddressProperty, deviceInfo.AddressMacConnectedTo.PhysicalAddress.Equals(PhysicalAddress.None) ? null : deviceInfo.AddressMacConnectedTo.PhysicalAddress);
            SetPropertyValueInternal(SoftwareVersionProperty, deviceInfo.VersionSoftware);
            SetPropertyValueInternal(HardwareVersionProperty, deviceInfo.VersionHardware);
            SetPropertyValueInternal(ProtocolVersionProperty, deviceInfo.ENetVersionNo);
            SetPropertyValueInternal(DeviceGroupIdProperty, deviceInfo.DeviceGroupId);
            SetPropertyValueInternal(HardwareTypeProperty, deviceInfo.SymplHardwareType);
            SetPropertyValueInternal(HardwareUniqueIdProperty, deviceInfo.HardwareUniqueId);
            SetPropertyValueInternal(RunlevelProperty, deviceInfo.Runlevel);
            SetPropertyValueInternal(TemperatureProperty, deviceInfo.Temperature);

            // Access rights depend on version number because of a bug in the protocol
            if (deviceInfo.ENetVersionNo.CompareTo(new VersionNo(0, 0, 1)) >= 0)
            {
                // On older protocol versions the DHCP value is never set, so it keeps its default
                // of true.
                SetPropertyValueInternal(EnableDhcpProperty, deviceInfo.IsDhcpEnabled == ENetAddressingMode.Dhcp);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the previous adapter, if it is disposable, before replacing it. Passing null
        /// detaches the adapter and makes every property read-only.
        /// </summary>
        internal virtual void SetAdapter(ISymplConfigurationAdapter adapter)
        {
            (ConfigurationAdapter as IDisposable)?.Dispose();
            ConfigurationAdapter = adapter;
        }
    }
}
