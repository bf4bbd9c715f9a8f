using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Implements a configuration for an LCE device.
    /// </summary>
    public sealed class LceDeviceConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="serialNo">The serial no.</param>
        /// <param name="nameProperty">The device name property.</param>
        /// <param name="currentDigitalInBitfield">The DIN bitfield.</param>
        public LceDeviceConfiguration(string name, string serialNo, StringPropertyDescriptor nameProperty, int currentDigitalInBitfield) : base(nameProperty)
        {
            // Properties are registered before their values are set, in the same order.
            base.RegisterProperty<string>(base.NameProperty);
            base.RegisterProperty(SerialNoProperty);
            base.RegisterProperty(DryContactStateProperty);

            base.SetPropertyValueInternal<string>(base.NameProperty, name);
            base.SetPropertyValueInternal(SerialNoProperty, serialNo);
            // The bitfield is cast to byte, so only its low 8 bits are stored; for example, 0x1FF
            // is stored as 0xFF.
            base.SetPropertyValueInternal(DryContactStateProperty, (byte)currentDigitalInBitfield);
        }

        /// <summary>
        /// Serienummer property.
        /// </summary>
        public static readonly PropertyDescriptor<string> SerialNoProperty =
            new PropertyDescriptor<string>("SerialNumberValue", PropertyAccess.ReadOnly, false,
                                           "SerialNumberLabel", string.Empty);

        /// <summary>
        /// Digital IO property.
        /// </summary>
        public static readonly PropertyDescriptor<byte> DryContactStateProperty =
            new PropertyDescriptor<byte>("DiscreteIoValue", PropertyAccess.ReadOnly, false,
                                         "DiscreteIoLabel", 0);

        /// <summary>
        /// Device does not write.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>Returns always false.</returns>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // Every property is read-only, so writes are refused for any descriptor and saving has
            // nothing to do.
            return false;
        }

        /// <summary>
        /// Starts saving the configuration.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }
    }
}
