/*
 * Unit prefixes for sensor readings: high nibble 0 marks fractions, Deci 0x01 to Yocto 0x0A, and
 * high nibble 1 marks multiples, so Kilo 0x13 mirrors Milli 0x03.
 */
namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-13: Sensor Unit Prefix Values
    /// </summary>
    public enum RdmSensorPrefix : byte
    {
        None = 0x00,
        Deci = 0x01,
        Centi = 0x02,
        Milli = 0x03,
        Micro = 0x04,
        Nano = 0x05,
        Pico = 0x06,
        Fempto = 0x07,
        Atto = 0x08,
        Zepto = 0x09,
        Yocto = 0x0a,
        Deca = 0x11,
        Hecto = 0x12,
        Kilo = 0x13,
        Mega = 0x14,
        Giga = 0x15,
        Terra = 0x16,
        Peta = 0x17,
        Exa = 0x18,
        Zetta = 0x19,
        Yotta = 0x1a
    }
}
