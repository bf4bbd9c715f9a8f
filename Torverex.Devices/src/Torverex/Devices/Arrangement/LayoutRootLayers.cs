/*
 * Layer selections as single bits that combine. For example, Labels | Wires = 8 | 32 = 40, and
 * None is 0.
 */
namespace Torverex.Devices.Arrangement
{
    using System;
    [Flags]
    public enum LayoutRootLayers
    {
        None = 0,
        Layout = 1 << 0,
        Groups = 1 << 1,
        Images = 1 << 2,
        Labels = 1 << 3,
        Universes = 1 << 4,
        Wires = 1 << 5,
    }
}
