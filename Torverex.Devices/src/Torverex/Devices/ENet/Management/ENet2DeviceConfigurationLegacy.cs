/*
 * Presents an ENet device-info message as a read-only device configuration. The constructor
 * registers ten common network and version properties, then adds more depending on the message's
 * concrete type, and finally fills all values through Update. Update can be called again later
 * with a newer message: it stores that message and overwrites the values, and it is the only way
 * values change here. CanWrite rejects every descriptor, and StartSaveConfiguration does nothing.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    public sealed class ENet2DeviceConfigurationLegacy: DeviceConfiguration
    {
        /// <summary>
        /// Every descriptor is static and declared with PropertyAccess.Ro, so all instances
        /// register the same descriptor objects, and the property set differs only in which of them
        /// are registered.
        /// </summary>
        public static readonly PropertyDescriptor<ENetDeviceType> DeviceType =
            new PropertyDescriptor<ENetDeviceType>(
                "DeviceType", PropertyAccess.Ro, false, "Device type", ENetDeviceType.None);

        public static readonly PropertyDescriptor<IPAddress> IpAddressProperty =
            new PropertyDescriptor<IPAddress>(
                "IpAddress", PropertyAccess.Ro, false, "IP Address", IPAddress.None);

        public static readonly PropertyDescriptor<IPAddress> SubnetMaskProperty =
            new PropertyDescriptor<IPAddress>(
                "SubnetMask", PropertyAccess.Ro, false, "Subnet Mask", IPAddress.None);

        public static readonly PropertyDescriptor<PhysicalAddress> MacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>(
                "MacAddress", PropertyAccess.Ro, false, "MAC Address", PhysicalAddress.None);

        public static readonly PropertyDescriptor<ushort> PortProperty =
            new PropertyDescriptor<ushort>(
                "Port", PropertyAccess.Ro, false, "Port", 0);

        public static readonly PropertyDescriptor<IPAddress> ConnectedToIpAddressProperty =
            new PropertyDescriptor<IPAddress>(
                "ConnectedToIpAddress", PropertyAccess.Ro, false, "Connected-to IP Address", IPAddress.None);

        public static readonly PropertyDescriptor<PhysicalAddress> ConnectedToMacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>(
                "ConnectedToMacAddress", PropertyAccess.Ro, false, "Connected-to MAC Address", PhysicalAddress.None);

        public static readonly PropertyDescriptor<IVersionNo> SoftwareVersionProperty =
            new PropertyDescriptor<IVersionNo>(
                "SoftwareVersion", PropertyAccess.Ro, false, "Software Version", null);

        public static readonly PropertyDescriptor<int> HardwareVersionProperty =
            new PropertyDescriptor<int>(
                "HardwareVersion", PropertyAccess.Ro, false, "Hardware Version", 0);

        public static readonly PropertyDescriptor<ENetDeviceInfoButlerXtRunlevel> RunlevelProperty =
            new PropertyDescriptor<ENetDeviceInfoButlerXtRunlevel>(
                "Runlevel", PropertyAccess.Ro, false, "Runlevel", ENetDeviceInfoButlerXtRunlevel.Bootloader);

        public static readonly PropertyDescriptor<ENetTemperature> TemperatureProperty =
            new PropertyDescriptor<ENetTemperature>(
                "Temperature", PropertyAccess.Ro, false, "Temperature", null);

        public static readonly PropertyDescriptor<ENetFanType> FanTypeProperty =
            new PropertyDescriptor<ENetFanType>(
                "FanType", PropertyAccess.Ro, false, "Fan Type", ENetFanType.None);

        public static readonly PropertyDescriptor<UInt32> FanRpmProperty =
            new PropertyDescriptor<uint>(
                "FanRpm", PropertyAccess.Ro, false, "Fan RPM", 0);

        public static readonly PropertyDescriptor<ENetDateTime> DateTimeProperty =
            new PropertyDescriptor<ENetDateTime>(
                "DateTime", PropertyAccess.Ro, false, "Date and time", default(ENetDateTime));

        public static readonly PropertyDescriptor<byte> DryContactStateProperty =
            new PropertyDescriptor<byte>(
                "DryContactState", PropertyAccess.Ro, false, "Dry-contact state mask", 0);

        /// <summary>
        /// Registration order is fixed: the name property handed to the base first, then nine
        /// shared descriptors, then the type-specific groups. A message type that matches none of
        /// the checks below ends up with only those ten properties.
        /// </summary>
        internal ENet2DeviceConfigurationLegacy(ENetDeviceInfo deviceInfo, StringPropertyDescriptor nameProperty)
            : base(nameProperty)
        {
            // The check has to come before Update, which dereferences deviceInfo without checking
            // it.
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            RegisterProperty(NameProperty);
            RegisterProperty(DeviceType);
            RegisterProperty(IpAddressProperty);
            RegisterProperty(SubnetMaskProperty);
            RegisterProperty(MacAddressProperty);
            RegisterProperty(PortProperty);
            RegisterProperty(ConnectedToIpAddressProperty);
            RegisterProperty(ConnectedToMacAddressProperty);
            RegisterProperty(SoftwareVersionProperty);
            RegisterProperty(HardwareVersionProperty);

            // ButlerXtEnhanced and CombineX messages add four properties: runlevel, temperature,
            // fan type and fan RPM. Update fills the same four from the same two types.
            if (deviceInfo is ENetDeviceInfoButlerXtEnhanced ||
                deviceInfo is ENetDeviceInfoCombineX)
            {
                RegisterProperty(RunlevelProperty);
                RegisterProperty(TemperatureProperty);
                RegisterProperty(FanTypeProperty);
                RegisterProperty(FanRpmProperty);
            }
            // UniX messages add only the runlevel.
            if (deviceInfo is ENetDeviceInfoUniX)
            {
                RegisterProperty(RunlevelProperty);
            }
            // SymphonyTriplEXT, HarmonyDUO and MciON2K messages add the runlevel plus date/time
            // and the dry-contact state mask. Runlevel is the one extra property shared by every
            // group.
            if (deviceInfo is ENetDeviceInfoSymphonyTriplEXT ||
                deviceInfo is ENetDeviceInfoHarmonyDUO ||
                deviceInfo is ENetDeviceInfoMciON2K)
            {
                RegisterProperty(RunlevelProperty);
                RegisterProperty(DateTimeProperty);
                RegisterProperty(DryContactStateProperty);
            }
            // Values are filled only after every descriptor this instance needs has been
            // registered.
            Update(deviceInfo);
        }

        /// <summary>
        /// Holds the message most recently passed to Update, including the first one from the
        /// constructor. Only Update assigns it, through the private setter.
        /// </summary>
        internal ENetDeviceInfo CurrentDeviceInfoMessage { get; private set; }

        /// <summary>
        /// Returns false for every descriptor, so the whole configuration is read-only to callers
        /// whatever a descriptor declares.
        /// </summary>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            return false;
        }

        /// <summary>
        /// Left empty: with CanWrite always false, no value can be changed through this
        /// configuration, so there is nothing to persist.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }

        /// <summary>
        /// Expects a non-null message, because nothing here checks for null. It stores the message
        /// first, then sets the common properties, then the type-specific ones through a single
        /// cast chain, so only one group is ever written per call.
        /// </summary>
        internal void Update(ENetDeviceInfo deviceInfo)
        {
            CurrentDeviceInfoMessage = deviceInfo;
            SetPropertyValueInternal(NameProperty, deviceInfo.DeviceName);
            SetPropertyValueInternal(DeviceType, deviceInfo.DeviceTypeSender);
            SetPropertyValueInternal(IpAddressProperty, deviceInfo.AddressIpSender.ManagedAddress);
            SetPropertyValueInternal(SubnetMaskProperty, deviceInfo.IpSubNetMaskSender.ManagedAddress);
            SetPropertyValueInternal(MacAddressProperty, deviceInfo.AddressMacSender.PhysicalAddress);
            SetPropertyValueInternal(PortProperty, deviceInfo.AnswerToSocketPort);
            // A raw connected-to address of 0 is stored as null instead of 0.0.0.0. For example,
            // Address == 0 gives null, and any other value gives its ManagedAddress.
            SetPropertyValueInternal(ConnectedToIpAddressProperty, deviceInfo.AddressIpConnectedTo.Address == 0
                                                                       ? null
                                                                       : deviceInfo.AddressIpConnectedTo.ManagedAddress);
            // The same rule applies to the MAC: a value equal to PhysicalAddress.None becomes
            // null, and anything else is stored as it is.
            SetPropertyValueInternal(ConnectedToMacAddressProperty, deviceInfo.AddressMacConnectedTo.PhysicalAddress.Equals(PhysicalAddress.None)
                                                                        ? null
                                                                        : deviceInfo.AddressMacConnectedTo.PhysicalAddress);
            SetPropertyValueInternal(SoftwareVersionProperty, deviceInfo.VersionSoftware);
            // Only the Build part of the hardware version is shown.
            SetPropertyValueInternal(HardwareVersionProperty, deviceInfo.VersionHardware.Build);

            // Each `as` cast yields null unless the message is of that type. The else-if chain
            // below tests the results in the order d, s, u, v, h, m and applies only the first
            // non-null one.
            var d = deviceInfo as ENetDeviceInfoButlerXtEnhanced;
            var s = deviceInfo as ENetDeviceInfoCombineX;
            var u = deviceInfo as ENetDeviceInfoUniX;
            var v = deviceInfo as ENetDeviceInfoSymphonyTriplEXT;
            var h = deviceInfo as ENetDeviceInfoHarmonyDUO;
            var m = deviceInfo as ENetDeviceInfoMciON2K;

            // The enhanced ButlerXt branch is checked first, so a message that matched more than
            // one cast would only take this branch.
            if (d != null)
            {
                SetPropertyValueInternal(RunlevelProperty, d.CurrentRunlevel);
                SetPropertyValueInternal(TemperatureProperty, d.Temperature);
                SetPropertyValueInternal(FanTypeProperty, d.FanType);
                SetPropertyValueInternal(FanRpmProperty, d.FanRpm);
            }
            else if (s != null)
            {
                SetPropertyValueInternal(RunlevelProperty, s.CurrentRunlevel);
                SetPropertyValueInternal(TemperatureProperty, s.Temperature);
                SetPropertyValueInternal(FanTypeProperty, s.FanType);
                SetPropertyValueInternal(FanRpmProperty, s.FanRpm);
            }
            else if (u != null)
            {
                SetPropertyValueInternal(RunlevelProperty, u.CurrentRunlevel);
            }
            else if (v != null)
            {
                SetPropertyValueInternal(RunlevelProperty, v.CurrentRunlevel);
                SetPropertyValueInternal(DateTimeProperty, v.CurrentDateTime);
                SetPropertyValueInternal(DryContactStateProperty, v.DryContactState);
            }
            else if (h != null)
            {
                SetPropertyValueInternal(RunlevelProperty, h.CurrentRunlevel);
                SetPropertyValueInternal(DateTimeProperty, h.CurrentDateTime);
                SetPropertyValueInternal(DryContactStateProperty, h.DryContactState);
            }
            else if (m != null)
            {
                SetPropertyValueInternal(RunlevelProperty, m.CurrentRunlevel);
                SetPropertyValueInternal(DateTimeProperty, m.CurrentDateTime);
                SetPropertyValueInternal(DryContactStateProperty, m.DryContactState);
            }
        }
    }
}
