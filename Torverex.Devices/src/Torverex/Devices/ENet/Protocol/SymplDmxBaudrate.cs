/*
 * Each value is the rate itself; for example, Rate250k = 250000. No member is 0.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplDmxBaudrate
    {
        Rate250k = 250000,
        Rate500k = 500000,
        Rate750k = 750000
    }
}
