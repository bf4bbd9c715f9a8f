namespace Torverex.Devices.ENet.Protocol
{
    using System;

    /// <summary>
    /// Device groups as single bits that combine; for example, DmxOut | DmxIn = 6. All is 0, the
    /// empty set, so HasFlag(All) is true for every value.
    /// </summary>
    [Flags]
    public enum ENetDeviceGroup : uint
    {
        All = 0x00000000,
        TorverexApplication = 0x00000001,
        DmxOut = 0x00000002,
        DmxIn = 0x00000004,
        IoBox = 0x00000008,
        Terminal = 0x00000010,
        Visualizer = 0x00000020,
        Mediaplayer = 0x00000040
    }
}
