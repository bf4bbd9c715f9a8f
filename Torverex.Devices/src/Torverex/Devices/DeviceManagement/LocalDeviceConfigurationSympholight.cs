/*
 * Holds a locally discovered Sympholight node's settings and status as typed properties, filled
 * from one ENetNodeProperties snapshot. Static PropertyDescriptor fields define each property once
 * for the whole type. The constructor registers them through RegisterProperty and then copies each
 * field of the snapshot into its matching property with SetPropertyValueInternal. In the shown
 * code only the constructor calls UpdateConfiguration, so values are written once, at
 * construction. Code holding the ILocalDeviceConfigurationSympholight interface can flag single
 * properties dirty or clean through an explicit interface method that forwards to the instance's
 * own SetIsPropertyDirty.
 */
namespace Torverex.Devices.DeviceManagement
{
    using Torverex.Base.Devices;
    using Torverex.Contracts;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using Torverex.Devices.Contracts.Internal.Configuration.Sympholight;
    using Torverex.Devices.ENet.Protocol;
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Sealed, so no subclass can register further descriptors or override StartSaveConfiguration;
    /// the registered set is exactly the one listed in the constructor.
    /// </summary>
    public sealed class LocalDeviceConfigurationSympholight : DeviceConfiguration, ILocalDeviceConfigurationSympholight
    {
        /// <summary>
        /// The descriptors are static readonly, so one object per property is shared by every
        /// instance. That object is the identifier passed to RegisterProperty,
        /// SetPropertyValueInternal and SetIsPropertyDirty. Each is declared
        /// PropertyAccess.ReadWrite with the same false flag, and the final argument differs by
        /// type: IPAddress.None here and for every other address property.
        /// </summary>
        public static readonly PropertyDescriptor<IPAddress> IpAddressProperty = new PropertyDescriptor<IPAddress>(Strings.Get(49448), PropertyAccess.ReadWrite, false, Strings.Get(22353), IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> SubnetMaskProperty = new PropertyDescriptor<IPAddress>(Strings.Get(49469), PropertyAccess.ReadWrite, false, Strings.Get(49492), IPAddress.None);
        /// <summary>
        /// The MAC address descriptor uses PhysicalAddress.None as its final argument, in the same
        /// way the address descriptors use IPAddress.None.
        /// </summary>
        public static readonly PropertyDescriptor<PhysicalAddress> MacAddressProperty = new PropertyDescriptor<PhysicalAddress>(Strings.Get(49553), PropertyAccess.ReadWrite, false, Strings.Get(49576), PhysicalAddress.None);
        /// <summary>
        /// The two version, two temperature and show name descriptors are reference-typed and pass
        /// null as their final argument, where value-typed descriptors pass a concrete value.
        /// </summary>
        public static readonly PropertyDescriptor<IVersionNo> SoftwareVersionProperty = new PropertyDescriptor<IVersionNo>(Strings.Get(49665), PropertyAccess.ReadWrite, false, Strings.Get(49698), null);
        public static readonly PropertyDescriptor<IVersionNo> HardwareVersionProperty = new PropertyDescriptor<IVersionNo>(Strings.Get(49769), PropertyAccess.ReadWrite, false, Strings.Get(49802), null);
        /// <summary>
        /// For an enum, default(SympholightHardwareBase) is whichever member has the numeric value
        /// zero.
        /// </summary>
        public static readonly PropertyDescriptor<SympholightHardwareBase> HardwareBaseProperty = new PropertyDescriptor<SympholightHardwareBase>(Strings.Get(49873), PropertyAccess.ReadWrite, false, Strings.Get(49904), default(SympholightHardwareBase));
        public static readonly PropertyDescriptor<ENetTemperature> CoreTemperatureProperty = new PropertyDescriptor<ENetTemperature>(Strings.Get(49969), PropertyAccess.ReadWrite, false, Strings.Get(50012), null);
        public static readonly PropertyDescriptor<ENetTemperature> ChassisTemperatureProperty = new PropertyDescriptor<ENetTemperature>(Strings.Get(50144), PropertyAccess.ReadWrite, false, Strings.Get(50183), null);
        public static readonly PropertyDescriptor<ENetSympholightSystemStatus> SystemStatusProperty = new PropertyDescriptor<ENetSympholightSystemStatus>(Strings.Get(50304), PropertyAccess.ReadWrite, false, Strings.Get(50331), ENetSympholightSystemStatus.Normal);
        public static readonly PropertyDescriptor<Guid> InstanceIdProperty = new PropertyDescriptor<Guid>(Strings.Get(50396), PropertyAccess.ReadWrite, false, Strings.Get(50419), default(Guid));
        public static readonly PropertyDescriptor<ushort> ConfigurationServerPortProperty = new PropertyDescriptor<ushort>(Strings.Get(50555), PropertyAccess.ReadWrite, false, Strings.Get(50606), (ushort)0);
        public static readonly PropertyDescriptor<string> ShowNameProperty = new PropertyDescriptor<string>(Strings.Get(50667), PropertyAccess.ReadWrite, false, Strings.Get(50686), null);
        public static readonly PropertyDescriptor<DateTime> ShowTimestampProperty = new PropertyDescriptor<DateTime>(Strings.Get(50763), PropertyAccess.ReadWrite, false, Strings.Get(50792), default(DateTime));
        /// <summary>
        /// EngineFps and MaximumLogFileAge are the only numeric descriptors with non-zero final
        /// arguments, 30 and 90. ConfigurationServerPort and PerformanceIndex pass zero.
        /// </summary>
        public static readonly PropertyDescriptor<int> EngineFpsProperty = new PropertyDescriptor<int>(Strings.Get(50922), PropertyAccess.ReadWrite, false, Strings.Get(50943), 30);
        public static readonly PropertyDescriptor<bool> AutoRestoreShowProperty = new PropertyDescriptor<bool>(Strings.Get(51070), PropertyAccess.ReadWrite, false, Strings.Get(51103), false);
        public static readonly PropertyDescriptor<bool> AutomaticNodeReplacementModeProperty = new PropertyDescriptor<bool>(Strings.Get(51220), PropertyAccess.ReadWrite, false, Strings.Get(51283), false);
        public static readonly PropertyDescriptor<short> MaximumLogFileAgeProperty = new PropertyDescriptor<short>(Strings.Get(51433), PropertyAccess.ReadWrite, false, Strings.Get(51472), (short)90);
        /// <summary>
        /// The time zone descriptor passes TimeZoneInfo.Utc, while DateTime passes
        /// default(DateTime), the MinValue of that type.
        /// </summary>
        public static readonly PropertyDescriptor<TimeZoneInfo> TimezoneProperty = new PropertyDescriptor<TimeZoneInfo>(Strings.Get(51612), PropertyAccess.ReadWrite, false, Strings.Get(51629), TimeZoneInfo.Utc);
        public static readonly PropertyDescriptor<DateTime> DateTimeProperty = new PropertyDescriptor<DateTime>(Strings.Get(51702), PropertyAccess.ReadWrite, false, Strings.Get(51729), default(DateTime));
        /// <summary>
        /// Each of the two network ports gets four parallel descriptors: configuration mode, IP
        /// address, subnet mask and gateway. Both modes pass
        /// NetworkPortConfiguration.DHCPAndSympholightAssigned, so any change to port 1 usually
        /// needs a twin change for port 2.
        /// </summary>
        public static readonly PropertyDescriptor<NetworkPortConfiguration> NetworkPort1ConfigurationProperty = new PropertyDescriptor<NetworkPortConfiguration>(Strings.Get(51810), PropertyAccess.ReadWrite, false, Strings.Get(51851), NetworkPortConfiguration.DHCPAndSympholightAssigned);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1IpAddressProperty = new PropertyDescriptor<IPAddress>(Strings.Get(51930), PropertyAccess.ReadWrite, false, Strings.Get(51965), IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1SubnetMaskProperty = new PropertyDescriptor<IPAddress>(Strings.Get(52032), PropertyAccess.ReadWrite, false, Strings.Get(52069), IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort1GatewayProperty = new PropertyDescriptor<IPAddress>(Strings.Get(52136), PropertyAccess.ReadWrite, false, Strings.Get(52171), IPAddress.None);
        public static readonly PropertyDescriptor<NetworkPortConfiguration> NetworkPort2ConfigurationProperty = new PropertyDescriptor<NetworkPortConfiguration>(Strings.Get(52238), PropertyAccess.ReadWrite, false, Strings.Get(52279), NetworkPortConfiguration.DHCPAndSympholightAssigned);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2IpAddressProperty = new PropertyDescriptor<IPAddress>(Strings.Get(52358), PropertyAccess.ReadWrite, false, Strings.Get(52393), IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2SubnetMaskProperty = new PropertyDescriptor<IPAddress>(Strings.Get(52460), PropertyAccess.ReadWrite, false, Strings.Get(52497), IPAddress.None);
        public static readonly PropertyDescriptor<IPAddress> NetworkPort2GatewayProperty = new PropertyDescriptor<IPAddress>(Strings.Get(52564), PropertyAccess.ReadWrite, false, Strings.Get(52599), IPAddress.None);
        public static readonly PropertyDescriptor<uint> PerformanceIndexProperty = new PropertyDescriptor<uint>(Strings.Get(52666), PropertyAccess.ReadWrite, false, Strings.Get(52701), 0u);

        /// <summary>
        /// Internal, so only code in this assembly can build an instance from a node snapshot.
        /// nameProperty goes to the DeviceConfiguration constructor, which runs before any
        /// registration here.
        /// </summary>
        internal LocalDeviceConfigurationSympholight(ENetNodeProperties nodeProperties, StringPropertyDescriptor nameProperty)
            : base(nameProperty)
        {
            // Every descriptor is registered before UpdateConfiguration writes any value. Each
            // SetPropertyValueInternal call below therefore targets a descriptor this instance has
            // already registered. Keep registration ahead of the copy when adding properties.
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

            // Fills the freshly registered properties from the snapshot, so the object leaves the
            // constructor holding the node's reported state rather than the descriptors' final
            // arguments.
            this.UpdateConfiguration(nodeProperties);
        }

        public override void StartSaveConfiguration()
        {
        }

        /// <summary>
        /// Copies the snapshot one member to one descriptor, with no conversion or validation;
        /// whatever the snapshot holds, including null references, is passed through as is. Adding
        /// a property takes three steps: a static descriptor, a RegisterProperty call in the
        /// constructor and a matching line here.
        /// </summary>
        private void UpdateConfiguration(ENetNodeProperties nodeProperties)
        {
            this.SetPropertyValueInternal(NameProperty, nodeProperties.Name);
            this.SetPropertyValueInternal(IpAddressProperty, nodeProperties.IpAddress);
            this.SetPropertyValueInternal(SubnetMaskProperty, nodeProperties.SubnetMask);
            this.SetPropertyValueInternal(MacAddressProperty, nodeProperties.MacAddress);
            this.SetPropertyValueInternal(SoftwareVersionProperty, nodeProperties.SoftwareVersion);
            // The hardware version property is filled from the node's BootCodeVersion member; the
            // snapshot has no member named HardwareVersion that is read here.
            this.SetPropertyValueInternal(HardwareVersionProperty, nodeProperties.BootCodeVersion);
            this.SetPropertyValueInternal(HardwareBaseProperty, nodeProperties.HardwareBase);
            this.SetPropertyValueInternal(CoreTemperatureProperty, nodeProperties.CoreTemperature);
            this.SetPropertyValueInternal(ChassisTemperatureProperty, nodeProperties.ChassisTemperature);
            // System status comes straight from the node. ENetSympholightSystemStatus.Normal on
            // the descriptor is only its declared final argument, not a value forced here.
            this.SetPropertyValueInternal(SystemStatusProperty, nodeProperties.SystemStatus);
            this.SetPropertyValueInternal(InstanceIdProperty, nodeProperties.InstanceId);
            this.SetPropertyValueInternal(ConfigurationServerPortProperty, nodeProperties.ConfigurationServerPort);
            this.SetPropertyValueInternal(ShowNameProperty, nodeProperties.ShowName);
            this.SetPropertyValueInternal(ShowTimestampProperty, nodeProperties.ShowTimestamp);
            this.SetPropertyValueInternal(EngineFpsProperty, nodeProperties.EngineFps);
            this.SetPropertyValueInternal(AutoRestoreShowProperty, nodeProperties.AutoRestoreShow);
            this.SetPropertyValueInternal(AutomaticNodeReplacementModeProperty, nodeProperties.AutomaticNodeReplacementMode);
            this.SetPropertyValueInternal(MaximumLogFileAgeProperty, nodeProperties.MaximumLogFileAge);
            // Time zone and date/time are the node's own reported values, taken from the snapshot,
            // not from the local machine's clock or zone.
            this.SetPropertyValueInternal(TimezoneProperty, nodeProperties.Timezone);
            this.SetPropertyValueInternal(DateTimeProperty, nodeProperties.DateTime);
            // Port settings are copied in the same order as the descriptors were declared: mode,
            // address, mask, then gateway for port 1, then the same four for port 2.
            this.SetPropertyValueInternal(NetworkPort1ConfigurationProperty, nodeProperties.Port1Configuration);
            this.SetPropertyValueInternal(NetworkPort1IpAddressProperty, nodeProperties.Port1IpAddress);
            this.SetPropertyValueInternal(NetworkPort1SubnetMaskProperty, nodeProperties.Port1SubnetMask);
            this.SetPropertyValueInternal(NetworkPort1GatewayProperty, nodeProperties.Port1Gateway);
            this.SetPropertyValueInternal(NetworkPort2ConfigurationProperty, nodeProperties.Port2Configuration);
            this.SetPropertyValueInternal(NetworkPort2IpAddressProperty, nodeProperties.Port2IpAddress);
            this.SetPropertyValueInternal(NetworkPort2SubnetMaskProperty, nodeProperties.Port2SubnetMask);
            this.SetPropertyValueInternal(NetworkPort2GatewayProperty, nodeProperties.Port2Gateway);
            this.SetPropertyValueInternal(PerformanceIndexProperty, nodeProperties.PerformanceIndex);
        }

        /// <summary>
        /// An explicit interface implementation, so it can be called only through an
        /// ILocalDeviceConfigurationSympholight reference, not on the class type directly. It
        /// exposes dirty-flag control to interface holders without adding a public member to the
        /// class.
        /// </summary>
        void ILocalDeviceConfigurationSympholight.SetIsPropertyDirty(PropertyDescriptorBase pd, bool isDirty)
        {
            // Inside the class, an explicit interface member cannot be reached as
            // this.SetIsPropertyDirty without a cast. This call therefore binds to the instance's
            // own SetIsPropertyDirty method and does not recurse back into the interface method.
            this.SetIsPropertyDirty(pd, isDirty);
        }
    }
}
