/*
 * Values equal the stop-bit count. No member is 0.
 */
namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public enum SerialStopBits
    {
        One = 1,
        Two = 2
    }
}
