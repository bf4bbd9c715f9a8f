/*
 * Poll record whose descriptor is pointer-sized, as WsaPoll in Win32UdpPort expects for a socket
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

[StructLayout(LayoutKind.Sequential)]
internal struct PollFdWin32
{
    public IntPtr FileDescriptor;
    public short Events;
    public short ReturnedEvents;
}
