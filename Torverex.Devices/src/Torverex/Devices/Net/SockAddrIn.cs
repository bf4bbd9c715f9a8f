using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

/// <summary>
/// Matches the native sockaddr_in layout (16 bytes); Port and Addr are in network byte order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct SockAddrIn
{
    public static readonly int Size = sizeof(SockAddrIn);

    public AddressFamily Family;
    public ushort Port;
    public InAddr Addr;
    public fixed byte Zero[8];

    /// <param name="addr">The address in network byte order.</param>
    /// <param name="port">The port in network byte order.</param>
    public SockAddrIn(InAddr addr, ushort port)
    {
        Family = AddressFamily.InterNetwork;
        Port = port;
        Addr = addr;
    }
}
