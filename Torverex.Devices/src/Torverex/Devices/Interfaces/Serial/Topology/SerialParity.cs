/*
 * Parity codes from 0, so None is the default.
 */
namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2
    }
}
