using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    /// <summary>
    /// Shared attribute descriptors for serial port settings; each default here applies when a
    /// configuration leaves the value unset.
    /// </summary>
    public static class SerialBusInterfaceAttributes
    {
        /// <summary>
        /// Attribute descriptor for serial port baudrate configuration
        /// </summary>
        public static readonly EnumAttributeDescriptor<SerialBaudrate> AttributeBaudrate =
            new EnumAttributeDescriptor<SerialBaudrate>("Baudrate", AttributeDescriptions.SerialBaudrate, SerialBaudrate.Rate115200, true);

        /// <summary>
        /// Attribute descriptor for serial port data bits configuration
        /// </summary>
        public static readonly EnumAttributeDescriptor<SerialDataBits> AttributeDatabits =
            new EnumAttributeDescriptor<SerialDataBits>("DataBits", AttributeDescriptions.SerialDataBits, SerialDataBits.Bits8, true);

        /// <summary>
        /// Attribute descriptor for serial port parity configuration
        /// </summary>
        public static readonly EnumAttributeDescriptor<SerialParity> AttributeParity =
            new EnumAttributeDescriptor<SerialParity>("Parity", AttributeDescriptions.SerialParity, SerialParity.None, false);

        /// <summary>
        /// Attribute descriptor for serial port stop bits configuration
        /// </summary>
        public static readonly EnumAttributeDescriptor<SerialStopBits> AttributeStopbits =
            new EnumAttributeDescriptor<SerialStopBits>("StopBits", AttributeDescriptions.SerialStopBits, SerialStopBits.One, false);

        /// <summary>
        /// Attribute descriptor for serial port active flag
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeActive =
            new BoolAttributeDescriptor("Active", AttributeDescriptions.SerialIsActive, false);

        /// <summary>
        /// Attribute descriptor for serial port name
        /// </summary>
        public static readonly StringAttributeDescriptor AttributePort =
            new StringAttributeDescriptor("Port", AttributeDescriptions.SerialPort, null);

        /// <summary>
        /// Attribute descriptor for serial port read timeout configuration
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeReadTimeout =
            new IntegerAttributeDescriptor("ReadTimeout", AttributeDescriptions.SerialReadTimeout, 500);

        /// <summary>
        /// Attribute descriptor for serial port write timeout configuration
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeWriteTimeout =
            new IntegerAttributeDescriptor("WriteTimeout", AttributeDescriptions.SerialWriteTimeout, -1 /* -1 : no timeout */);

        /// <summary>
        /// Attribute descriptor for serial port DTR enable configuration
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeDtrEnable =
            new BoolAttributeDescriptor("DtrEnable", AttributeDescriptions.SerialDtrEnabled, false);

        /// <summary>
        /// Attribute descriptor for serial port RTS mode configuration
        /// </summary>
        public static readonly EnumAttributeDescriptor<SerialRtsMode> AttributeRtsMode =
            new EnumAttributeDescriptor<SerialRtsMode>("RtsMode", AttributeDescriptions.SerialRtsMode, SerialRtsMode.Off, false);

        /// <summary>
        /// Attribute descriptor for serial port Xon/Xoff configuration
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeXonXoff =
            new BoolAttributeDescriptor("XonXoff", AttributeDescriptions.SerialXonXoff, false);
    }
}
