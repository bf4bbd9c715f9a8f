using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Read-only settings view of a first-generation ENet device: its identity from the discovery
    /// and the file name and extra text of its latest status message.
    /// </summary>
    public sealed class ENet1DeviceConfiguration : DeviceConfiguration
    {
        public static readonly PropertyDescriptor<ENetDeviceType> DeviceType =
            new PropertyDescriptor<ENetDeviceType>(
                "DeviceType", PropertyAccess.Ro, false, "Device type", ENetDeviceType.None);

        public static readonly PropertyDescriptor<IPAddress> IpAddressProperty =
            new PropertyDescriptor<IPAddress>(
                "IpAddress", PropertyAccess.Ro, false, "IP Address", IPAddress.None);

        public static readonly PropertyDescriptor<PhysicalAddress> MacAddressProperty =
            new PropertyDescriptor<PhysicalAddress>(
                "MacAddress", PropertyAccess.Ro, false, "MAC Address", PhysicalAddress.None);

        public static readonly PropertyDescriptor<string> SoftwareVersionProperty =
            new PropertyDescriptor<string>(
                "SoftwareVersion", PropertyAccess.Ro, false, "Software Version", string.Empty);

        public static readonly PropertyDescriptor<string> FileNameProperty =
            new PropertyDescriptor<string>(
                "FileName", PropertyAccess.Ro, false, "File name", string.Empty);

        public static readonly PropertyDescriptor<string> ExtraProperty =
            new PropertyDescriptor<string>(
                "Extra", PropertyAccess.Ro, false, "Extra", string.Empty);

        internal ENet1DeviceConfiguration(string name, ENetDeviceType type, PhysicalAddress mac, IPAddress ip, StringPropertyDescriptor nameProperty)
            : base(nameProperty)
        {
            RegisterProperty(NameProperty);
            RegisterProperty(DeviceType);
            RegisterProperty(IpAddressProperty);
            RegisterProperty(MacAddressProperty);
            RegisterProperty(SoftwareVersionProperty);
            RegisterProperty(FileNameProperty);
            RegisterProperty(ExtraProperty);

            SetPropertyValueInternal(NameProperty, name);
            SetPropertyValueInternal(DeviceType, type);
            SetPropertyValueInternal(MacAddressProperty, mac);
            SetPropertyValueInternal(IpAddressProperty, ip);
        }

        /// <summary>
        /// Every property is read-only, whatever its descriptor says.
        /// </summary>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            return false;
        }

        /// <summary>
        /// Nothing is ever written back to the device, so saving does nothing.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }

        /// <summary>
        /// Takes the values of a status message: the file name the device reports under, its
        /// extra text and the address it was sent from.
        /// </summary>
        internal void UpdateFromStatus(string fileName, ENet1Message message, IPAddress address)
        {
            SetPropertyValueInternal(NameProperty, fileName);
            SetPropertyValueInternal(FileNameProperty, message.FileName);
            SetPropertyValueInternal(ExtraProperty, message.Extra);
            SetPropertyValueInternal(IpAddressProperty, address);
        }
    }
}
