/*
 * E1.20 sensor units, numbered from 0x00 to 0x1C with no gaps. Each Description holds the unit's
 * symbol as display text. A reading's full unit combines this with an RdmSensorPrefix, for example
 * Kilo with Watt for kilowatts.
 */
using System.ComponentModel;

namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-12: Sensor Unit Values
    /// </summary>
    public enum RdmSensorUnit : byte
    {
        /// <summary>
        /// Zero, so an unset RdmSensorUnit field reads as None; unlike every other member it has no
        /// Description attribute, so there is no symbol to show.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// The Description is the Celsius symbol, though the member is named Centigrade.
        /// </summary>
        [Description("°C")]
        Centigrade = 0x01,

        [Description("V DC")]
        VoltsDc = 0x02,

        [Description("V AC Peak")]
        VoltsAcPeak = 0x03,

        [Description("V AC Rms")]
        VoltsAcRms = 0x04,

        [Description("A DC")]
        AmpereDc = 0x05,

        [Description("A AC Peak")]
        AmpereAcPeak = 0x06,

        [Description("A AC Rms")]
        AmpereAcRms = 0x07,

        [Description("Hz")]
        Hertz = 0x08,

        [Description("Ω")]
        Ohm = 0x09,

        [Description("W")]
        Watt = 0x0a,

        /// <summary>
        /// Its symbol Kg already includes kilo, so any prefix applies on top of the kilogram.
        /// </summary>
        [Description("Kg")]
        Kilogram = 0x0b,

        [Description("m")]
        Meters = 0x0c,

        [Description("m²")]
        MetersSquared = 0x0d,

        [Description("m³")]
        MetersCubed = 0x0e,

        [Description("Kg/m³")]
        KilogrammesPerMeterCubed = 0x0f,

        [Description("m/s")]
        MetersPerSecond = 0x10,

        [Description("m/s²")]
        MetersPerSecondSquared = 0x11,

        [Description("N")]
        Newton = 0x12,

        [Description("J")]
        Joule = 0x13,

        [Description("Pa")]
        Pascal = 0x14,

        [Description("s")]
        Second = 0x15,

        [Description("°")]
        Degree = 0x16,

        [Description("sr")]
        Steradian = 0x17,

        [Description("cd")]
        Candela = 0x18,

        [Description("lm")]
        Lumen = 0x19,

        [Description("lx")]
        Lux = 0x1a,

        [Description("ire")]
        Ire = 0x1b,

        [Description("B")]
        Byte = 0x1c
    }
}
