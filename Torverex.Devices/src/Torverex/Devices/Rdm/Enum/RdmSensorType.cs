/*
 * E1.20 sensor kinds, numbered from 0x00 to 0x20 with no gaps, so any byte up to 0x20 cast to this
 * enum names a member and any byte above it does not. Each member has a Description with display
 * text. The unit a sensor reports in is a separate RdmSensorUnit value.
 */
using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-11: Sensor Type Values
    /// </summary>
    public enum RdmSensorType : byte
    {
        /// <summary>
        /// Temperature is 0x00, so an unset RdmSensorType field reads as Temperature; this enum has
        /// no None or unknown member.
        /// </summary>
        [Description("Temperature")]
        Temperature = 0x00,

        [Description("Voltage")]
        Voltage = 0x01,

        [Description("Current")]
        Current = 0x02,

        [Description("Frequency")]
        Frequency = 0x03,

        [Description("Resistance")]
        Resistance = 0x04,

        [Description("Power")]
        Power = 0x05,

        [Description("Mass")]
        Mass = 0x06,

        [Description("Length")]
        Length = 0x07,

        [Description("Area")]
        Area = 0x08,

        [Description("Volume")]
        Volume = 0x09,

        [Description("Density")]
        Density = 0x0a,

        [Description("Velocity")]
        Velocity = 0x0b,

        [Description("Acceleration")]
        Acceleration = 0x0c,

        [Description("Force")]
        Force = 0x0d,

        [Description("Energy")]
        Energy = 0x0e,

        [Description("Pressure")]
        Pressure = 0x0f,

        [Description("Time")]
        Time = 0x10,

        [Description("Angle")]
        Angle = 0x11,

        /// <summary>
        /// PositionX, PositionY and PositionZ are consecutive, 0x12 to 0x14.
        /// </summary>
        [Description("Position X")]
        PositionX = 0x12,

        [Description("Position Y")]
        PositionY = 0x13,

        [Description("Position Z")]
        PositionZ = 0x14,

        [Description("Angular Velocity")]
        AngularVelocity = 0x15,

        [Description("Luminous Intensity")]
        LuminousIntensity = 0x16,

        [Description("Luminous Flux")]
        LuminousFlux = 0x17,

        [Description("Illuminance")]
        Illuminance = 0x18,

        /// <summary>
        /// The three chrominance entries run 0x19 to 0x1B in red, green, blue order.
        /// </summary>
        [Description("Chrominance Red")]
        ChrominanceRed = 0x19,

        [Description("Chrominance Green")]
        ChrominanceGreen = 0x1a,

        [Description("Chrominance Blue")]
        ChrominanceBlue = 0x1b,

        [Description("Contacts")]
        Contacts = 0x1c,

        [Description("Memory")]
        Memory = 0x1d,

        [Description("Items")]
        Items = 0x1e,

        [Description("Humidity")]
        Humidity = 0x1f,

        [Description("Counter 16Bit")]
        Counter16Bit = 0x20
    }
}
