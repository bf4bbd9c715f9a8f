/*
 * DMX direction in which Output is 0, the default.
 */
namespace Torverex.Devices.Interfaces.Dmx.Topology
{
    public enum DmxDirection
    {
        Output = 0,
        Input = 1
    }
}
