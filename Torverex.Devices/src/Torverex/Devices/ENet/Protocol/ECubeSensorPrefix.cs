/*
 * Signed powers of ten; for example, Milli = -3 is a factor of 10^-3. None = 0 is a factor of 1.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ECubeSensorPrefix : sbyte
    {
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        Centi = -2,
        Deci = -1,
        None = 0,
        Deca = 1,
        Hecto = 2,
        Kilo = 3,
    }
}
