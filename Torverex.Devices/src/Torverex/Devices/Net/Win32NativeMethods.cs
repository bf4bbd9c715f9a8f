/*
 * Declares the Winsock entry points in ws2_32.dll for UDP on Windows: socket creation and options,
 * ioctlsocket control, binding, WSAPoll, and WSASendTo and WSARecvFrom, which take buffer arrays
 * and optional overlapped structures.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

internal static partial class Win32NativeMethods
{
    /// <summary>
    /// A Winsock socket is a handle, so it is returned and passed as nint rather than as int.
    /// </summary>
    [LibraryImport("ws2_32.dll", EntryPoint = "socket")]
    public static partial nint CreateSocket(AddressFamily af, SocketType type, ProtocolType protocol);

    [LibraryImport("ws2_32.dll", EntryPoint = "setsockopt")]
    public static unsafe partial int SetSocketOption(nint s, SocketOptionLevel level, SocketOptionName optname, void* optval, int optlen);

    [LibraryImport("ws2_32.dll", EntryPoint = "shutdown")]
    public static partial int ShutdownSocket(nint s, SocketShutdown how);

    [LibraryImport("ws2_32.dll", EntryPoint = "closesocket")]
    public static partial int CloseSocket(nint s);

    [LibraryImport("ws2_32.dll", EntryPoint = "ioctlsocket")]
    public static unsafe partial int IoctlSocket(nint s, uint cmd, uint* argp);

    /// <summary>
    /// The address is passed by readonly reference, so the native function receives a pointer to it.
    /// </summary>
    [LibraryImport("ws2_32.dll", EntryPoint = "bind")]
    public static partial int Bind(nint s, in SockAddrIn addr, int namelen);

    [LibraryImport("ws2_32.dll", EntryPoint = "WSAPoll")]
    public static unsafe partial int WsaPoll(PollFdWin32* fdArray, int fds, int timeout);

    /// <summary>
    /// SuppressGCTransition skips the runtime's GC mode switch around the call, which is valid only
    /// for calls that return quickly and never block or call back into managed code.
    /// </summary>
    [LibraryImport("ws2_32.dll", EntryPoint = "WSASendTo")]
    [SuppressGCTransition]
    public static unsafe partial int WsaSendTo(nint socket, WsaBuf* buffers, uint bufferCount, out uint numberOfBytesSent, uint flags, SockAddrIn to, int toLen, WsaOverlapped* overlapped, nint completionRoutine);

    /// <summary>
    /// fromLen is in/out: the caller passes the size of the from buffer, and Winsock writes back
    /// the length of the sender address it stored.
    /// </summary>
    [LibraryImport("ws2_32.dll", EntryPoint = "WSARecvFrom")]
    public static unsafe partial int WsaRecvFrom(nint socket, WsaBuf* buffers, uint bufferCount, out uint numberOfBytesRecvd, ref uint flags, SockAddrIn* from, ref int fromLen, WsaOverlapped* overlapped, nint completionRoutine);
}
