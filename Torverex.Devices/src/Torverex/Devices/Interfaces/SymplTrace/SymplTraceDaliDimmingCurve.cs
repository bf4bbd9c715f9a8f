/*
 * Dimming curve choice in which Linear is 0, the default.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    public enum SymplTraceDaliDimmingCurve
    {
        Linear = 0,
        Logarithmic = 1,
    }
}
