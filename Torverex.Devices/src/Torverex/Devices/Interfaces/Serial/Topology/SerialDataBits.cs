/*
 * Each value equals its data-bit count, from 5 to 8.
 */
namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public enum SerialDataBits
    {
        Bits5 = 5,
        Bits6 = 6,
        Bits7 = 7,
        Bits8 = 8
    }
}
