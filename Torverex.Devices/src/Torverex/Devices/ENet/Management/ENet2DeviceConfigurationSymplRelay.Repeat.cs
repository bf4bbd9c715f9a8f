/*
 * Holds three boolean relay properties for a Sympl relay device, registered by the constructor and
 * set together from a bit field passed to Update.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The configuration object for a Sympl-based relay device.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplRelay
        : ENet2DeviceConfigurationSympl
    {
        public ENet2DeviceConfigurationSymplRelay(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property);
        }

        /// <summary>
        /// Bit 0 sets Relay1, bit 1 Relay2 and bit 2 Relay3, and higher bits are ignored. For
        /// example, 0x5 gives Relay1 true, Relay2 false and Relay3 true; every call writes all
        /// three.
        /// </summary>
        internal void Update(uint currentBitField)
        {
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property, (currentBitField & 0x00000001) != 0);
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property, (currentBitField & 0x00000002) != 0);
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property, (currentBitField & 0x00000004) != 0);
        }
    }
}
