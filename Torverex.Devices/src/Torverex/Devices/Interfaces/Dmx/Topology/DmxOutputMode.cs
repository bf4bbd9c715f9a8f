/*
 * DMX output encoding in which Epix is 0, the default.
 */
namespace Torverex.Devices.Interfaces.Dmx.Topology
{
    public enum DmxOutputMode
    {
        Epix = 0,
        Dmx = 1
    }
}
