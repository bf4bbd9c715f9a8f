/*
 * Mirror of a Winsock buffer descriptor: a byte length and a pointer, which ReceiveThreadProc
 * points at its receive buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

[StructLayout(LayoutKind.Sequential)]
internal struct WsaBuf
{
    public int Length;
    public unsafe byte* Buffer;
}
