namespace Torverex.Devices.ENet.Protocol
{
    using System;

    /// <summary>
    /// Ok is 0, meaning no bits set. Timeout is bit 0x0001.
    /// </summary>
    [Flags]
    public enum ENetDmxRdmResponseFlags : ushort
    {
        Ok = 0,
        Timeout = 0x0001
    }
}
