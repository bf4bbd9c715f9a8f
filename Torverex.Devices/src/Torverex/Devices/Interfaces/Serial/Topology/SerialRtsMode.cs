/*
 * RTS modes from 0, so Off is the default.
 */
namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public enum SerialRtsMode
    {
        Off = 0,
        On = 1,
        Handshake = 2
    }
}
