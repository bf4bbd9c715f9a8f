using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

/// <summary>
/// Matches the native in_addr layout: one IPv4 address in network byte order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct InAddr
{
    /// <summary>
    /// The address that binds to every local interface.
    /// </summary>
    public static readonly InAddr Any = new(0);

    public uint Addr;

    public InAddr(uint addr)
    {
        Addr = addr;
    }
}
