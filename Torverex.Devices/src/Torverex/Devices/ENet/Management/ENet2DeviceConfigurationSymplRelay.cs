namespace Torverex.Devices.ENet.Management
{
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    ///     Device configuration of a SYMPL relay ENet Device
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplRelay : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        ///     Creates a new instance of the ENet2DeviceConfigurationSymplRelay class
        /// </summary>
        /// <param name="deviceInfo">Device information about the device</param>
        /// <param name="nameProperty">Name property descriptor</param>
        public ENet2DeviceConfigurationSymplRelay(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // The three relays are read-only and mirror the device; their values are set only
            // through Update, never by the user.
            this.RegisterProperty<bool>(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property);
            this.RegisterProperty<bool>(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property);
            this.RegisterProperty<bool>(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property);
        }

        /// <summary>
        ///     Sets the relay state of the ENet device configuration
        /// </summary>
        /// <param name="state">The new Relay state</param>
        internal void Update(uint state)
        {
            // Each relay takes one bit of the state: bit 0 for relay 1, bit 1 for relay 2, bit 2
            // for relay 3. For example, a state of 5 (binary 101) turns relays 1 and 3 on and
            // relay 2 off.
            this.SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay1Property, (state & 1u) != 0);
            this.SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay2Property, (state & 2u) != 0);
            this.SetPropertyValueInternal(ENet2DeviceConfigurationSymplRelayProperties.Relay3Property, (state & 4u) != 0);
        }
    }

    /// <summary>
    ///     Defines property descriptor for a SYMPL relay ENet Device
    /// </summary>
    public static class ENet2DeviceConfigurationSymplRelayProperties
    {
        /// <summary>
        ///     Relay1 state
        /// </summary>
        public static readonly PropertyDescriptor<bool> Relay1Property = new PropertyDescriptor<bool>(StringTable.Get(81591), PropertyAccess.Read,
           isPersistent: false, description: StringTable.Get(81622), initialValue: false);

        /// <summary>
        ///     Relay2 state
        /// </summary>
        public static readonly PropertyDescriptor<bool> Relay2Property = new PropertyDescriptor<bool>(StringTable.Get(81683), PropertyAccess.Read,
           isPersistent: false, description: StringTable.Get(81622), initialValue: false);

        /// <summary>
        ///     Relay3 state
        /// </summary>
        public static readonly PropertyDescriptor<bool> Relay3Property = new PropertyDescriptor<bool>(StringTable.Get(81714), PropertyAccess.Read,
           isPersistent: false, description: StringTable.Get(81622), initialValue: false);
    }
}
