using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Provides the relay configuration of three relays.
    /// </summary>
    /// <seealso cref="Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl" />
    internal sealed class ENet2DeviceConfigurationSymplRelays : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ENet2DeviceConfigurationSymplRelays"/> class.
        /// </summary>
        /// <param name="currentDeviceInfo">The current device information.</param>
        /// <param name="sendCommandProperty">The send command property.</param>
        public ENet2DeviceConfigurationSymplRelays(ENetDeviceInfoECube currentDeviceInfo, StringPropertyDescriptor sendCommandProperty)
            : base(currentDeviceInfo, sendCommandProperty)
        {
            // Three relay properties are registered, and SetRelayStates below fills exactly these
            // three.
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property);
        }

        /// <summary>
        /// Sets the relay states from a bit mask (bit 0 = relay 1, bit 1 = relay 2, bit 2 = relay 3).
        /// </summary>
        /// <param name="relayMask">The relay bit mask.</param>
        internal void SetRelayStates(uint relayMask)
        {
            // Only bits 0 to 2 of the mask are read and any higher bits are ignored; for example,
            // a mask of 5 (binary 101) switches relays 1 and 3 on and relay 2 off.
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property, (relayMask & 1) != 0);
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property, (relayMask & 2) != 0);
            SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property, (relayMask & 4) != 0);
        }
    }
}
