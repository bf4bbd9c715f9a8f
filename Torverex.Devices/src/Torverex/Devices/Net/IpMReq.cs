using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

/// <summary>
/// Matches the native ip_mreq layout used to join or leave a multicast group.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct IpMReq
{
    public static readonly unsafe int Size = sizeof(IpMReq);

    public uint MulticastGroupAddress;
    public uint InterfaceAddress;
}

/// <summary>
/// Matches the native ip_mreqn layout (Linux), which adds the interface index.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct IpMReqN
{
    public static readonly unsafe int Size = sizeof(IpMReqN);

    public uint MulticastGroupAddress;
    public uint InterfaceAddress;
    public int InterfaceIndex;
}
