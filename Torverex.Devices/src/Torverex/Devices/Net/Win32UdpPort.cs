/*
 * Runs one UDP socket bound to a single local IPv4 address through native Winsock calls, on a
 * dedicated receive thread. That thread creates and configures the socket, rejoins every
 * remembered multicast group, then waits in WsaPoll and drains all queued datagrams at each
 * wake-up. It hands each datagram to the callback, split by whether the sender address equals the
 * local one. When the loop ends, cleanup closes the socket and, unless ReconnectCancellation was
 * requested, waits five seconds and starts a fresh receive thread, so the port keeps retrying.
 * _multicastGroups is shared between callers and the receive thread under its own lock, and
 * FailRetrying lets a failure and its recovery each be logged once per outage.
 */
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Devices.Net;

/// <summary>
/// Mirror of the Winsock overlapped-I/O record, with Size giving its unmanaged byte size.
/// </summary>
internal struct WsaOverlapped
{
    public IntPtr Internal;
    public IntPtr InternalHigh;
    public uint Offset;
    public uint OffsetHigh;
    public IntPtr EventHandle;

    public static readonly unsafe int Size = sizeof(WsaOverlapped);
}

internal sealed partial class Win32UdpPort : NativeUdpPort
{
    private sealed partial class UdpLog
    {
        private readonly ILogger _logger;

        public UdpLog(ILogger logger) => _logger = logger;

        /// <summary>
        /// The logging source generator supplies the bodies of these partial methods.
        /// </summary>
        [LoggerMessage(120, LogLevel.Error, "Failed to create UDP socket for {localIp}. Retrying...")]
        public partial void UdpFailCreateSocket(string localIp);

        [LoggerMessage(121, LogLevel.Information, "Communication was now successfully enabled for {localIp} on network adapter {adapter}.")]
        public partial void UdpRecovered(string localIp, string adapter);

        [LoggerMessage(122, LogLevel.Error, "There was an error while processing a received UDP packet from {sender}. Message: {message}")]
        public partial void UdpReceiveError(Exception exception, IPAddress sender, string? message);

        [LoggerMessage(123, LogLevel.Error, "Failed to join the multicast group {group} with interface address {iface}.")]
        public partial void UdpFailJoinMulticastGroup(IPAddress group, IPAddress iface);
    }

    /// <summary>
    /// Marks a socket that is not open, and also serves as the failure result when compared against
    /// SetSocketOption, Bind and WsaRecvFrom return values.
    /// </summary>
    private const nint InvalidSocket = -1;
    /// <summary>
    /// Winsock ioctl command for non-blocking mode; CreateSocket passes it a value of 1.
    /// </summary>
    private const uint FIONBIO = 0x8004667E;
    private readonly string _adapterName;
    /// <summary>
    /// Remembers every joined group so that each new socket can rejoin them after a reconnect.
    /// </summary>
    private readonly HashSet<uint> _multicastGroups = new();
    private readonly UdpLog _log;
    private readonly IUdpPortCallback _udpPortCallback;
    private IntPtr _socket;
    private Thread? _receiveThread;

    public Win32UdpPort(ILogger logger, IUdpPortCallback udpPortCallback, SockAddrIn ipAddress, SockAddrIn subnetMask,
        ushort port, string adapterName)
        : base(ipAddress, subnetMask, port)
    {
        _log = new UdpLog(logger);
        _udpPortCallback = udpPortCallback;
        _adapterName = adapterName;
        _socket = InvalidSocket;
        // Socket creation happens on this thread, not in the constructor, so the port only becomes
        // usable once the thread sets PortInitialized.
        _receiveThread = new Thread(ReceiveThreadProc) { Name = "Native UDP Receive Thread for " + new IPAddress(ipAddress.Addr.Addr) };
        _receiveThread.Start();
    }

    public override void JoinMulticastGroup(uint multicastGroupAddress)
    {
        // A duplicate address leaves the set unchanged and sends no second request. If the socket
        // is not open yet, the request cannot take effect, but the group stays in the set and
        // ReceiveThreadProc joins it after creating the socket.
        lock (_multicastGroups)
            if (_multicastGroups.Add(multicastGroupAddress))
                SendJoinMulticastGroupRequest(multicastGroupAddress);
    }

    public override void LeaveMulticastGroup(uint multicastGroupAddress)
    {
        // A drop request is sent only for a group that was in the set.
        lock (_multicastGroups)
            if (_multicastGroups.Remove(multicastGroupAddress))
                SendLeaveMulticastGroupRequest(multicastGroupAddress);
    }

    protected override void CloseAsync()
    {
        // Both shutdown and close act on the socket the receive thread is polling, and marking it
        // invalid keeps cleanup from closing the handle again.
        if (PortInitialized && _socket != InvalidSocket)
        {
            Win32NativeMethods.ShutdownSocket(_socket, SocketShutdown.Both);
            Win32NativeMethods.CloseSocket(_socket);
            _socket = InvalidSocket;
        }
    }

    protected override void WaitForClose() => _receiveThread!.Join();

    /// <summary>
    /// Setup runs in a fixed order: broadcast on, optional DontRoute, a 64 MiB send buffer, a 16
    /// MiB receive buffer, TTL 128, non-blocking mode, then bind. The options sit in stack memory
    /// because the native option calls take pointers.
    /// </summary>
    private unsafe bool CreateSocket(out IntPtr socket, SockAddrIn bindAddress, bool dontRoute)
    {
        int* enable = stackalloc int[] { 1 };
        int* sendBuf = stackalloc int[] { 64 * 1024 * 1024 };
        int* recvBuf = stackalloc int[] { 16 * 1024 * 1024 };
        int* ttl = stackalloc int[] { 128 };
        uint* nonBlocking = stackalloc uint[] { 1 };

        socket = Win32NativeMethods.CreateSocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        if (socket == InvalidSocket)
        {
            socket = InvalidSocket;
            return false;
        }

        // The || chain stops at the first failing step, and any failure closes the half-configured
        // socket and returns false with socket set to InvalidSocket.
        if (Win32NativeMethods.SetSocketOption(socket, SocketOptionLevel.Socket, SocketOptionName.Broadcast, enable, sizeof(int)) == InvalidSocket
            || (dontRoute && Win32NativeMethods.SetSocketOption(socket, SocketOptionLevel.Socket, SocketOptionName.DontRoute, enable, sizeof(int)) == InvalidSocket)
            || Win32NativeMethods.SetSocketOption(socket, SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBuf, sizeof(int)) == InvalidSocket
            || Win32NativeMethods.SetSocketOption(socket, SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, recvBuf, sizeof(int)) == InvalidSocket
            || Win32NativeMethods.SetSocketOption(socket, SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, ttl, sizeof(int)) == InvalidSocket
            || Win32NativeMethods.IoctlSocket(socket, FIONBIO, nonBlocking) != 0
            || Win32NativeMethods.Bind(socket, bindAddress, SockAddrIn.Size) == InvalidSocket)
        {
            Win32NativeMethods.CloseSocket(socket);
            socket = InvalidSocket;
            return false;
        }

        return true;
    }

    private unsafe void ReceiveThreadProc()
    {
        using var senderAddress = new Unmanaged<SockAddrIn>(1, 0);
        // Each datagram is read into this single 2048-byte buffer, which senderBuffer describes to
        // WsaRecvFrom.
        using var receiveBuffer = new Unmanaged<byte>(2048, 0);
        using var descriptor = new Unmanaged<PollFdWin32>(1, 0);
        string localIp = new IPAddress(IpAddress).ToString();
        WsaBuf senderBuffer = new() { Length = receiveBuffer.AllocatedSize, Buffer = receiveBuffer.Item };

        if (!CreateSocket(out _socket, LocalIpAddress, true))
        {
            // During a run of failed attempts, only the first logs an error; each retry after the
            // five-second wait stays quiet.
            if (!FailRetrying)
            {
                _log.UdpFailCreateSocket(localIp);
                FailRetrying = true;
            }
            // The returned task is not awaited: this thread ends at once, and the retry delay
            // continues asynchronously.
            ReceiveThreadCleanup();
            return;
        }
        descriptor.Item->FileDescriptor = _socket;
        // The loop below tests this same bit set to decide that data can be read.
        descriptor.Item->Events = 0x0100 | 0x0200;
        PortInitialized = true;
        // A socket that succeeds after failures logs the recovery and skips discovery; otherwise
        // discovery is sent, and any exception from it is ignored so the thread still reaches its
        // loop.
        if (FailRetrying)
        {
            _log.UdpRecovered(localIp, _adapterName);
            FailRetrying = false;
        }
        else
            try
            {
                _udpPortCallback.SendDiscoveryMessage();
            }
            catch (Exception)
            {
            }

        // Groups added while no socket existed are joined here.
        lock (_multicastGroups)
            foreach (uint i in _multicastGroups)
                SendJoinMulticastGroupRequest(i);

        // Loops until poll returns zero, fails, or reports an error or hang-up on the socket.
        while (Win32NativeMethods.WsaPoll(descriptor.Item, 1, -1) > 0 && (descriptor.Item->ReturnedEvents & (0x0004 | 0x0001)) == 0)
        {
            // WsaPoll waits with no timeout. When the readable bits are set, the inner loop keeps
            // reading until WsaRecvFrom fails. On this non-blocking socket that happens once the
            // queue is empty, so one wake-up can deliver many datagrams.
            if ((descriptor.Item->ReturnedEvents & (0x0100 | 0x0200)) != 0)
                while (true)
                {
                    uint flags = 0;
                    // The size is reset each time because WsaRecvFrom writes the actual address
                    // length back into it.
                    int size = SockAddrIn.Size;
                    if (Win32NativeMethods.WsaRecvFrom(_socket, &senderBuffer, 1, out uint length, ref flags, senderAddress.Item,
                        ref size, null, 0) == InvalidSocket)
                        break;
                    try
                    {
                        if (senderAddress.Item->Addr.Addr != LocalIpAddress.Addr.Addr)
                            _udpPortCallback.HandleReceivedMessage(senderAddress.Item, receiveBuffer.Item, (int)length);
                        else
                            _udpPortCallback.HandleReceivedLocalMessage(receiveBuffer.Item, (int)length);
                    }
                    catch (Exception exception)
                    {
                        // A handler exception is logged with the sender, and reading goes on with
                        // the next datagram.
                        var sender = new IPAddress(senderAddress.Item->Addr.Addr);
                        _log.UdpReceiveError(exception, sender, exception.Message);
                    }
                }
        }
        // This is reached when poll returns zero or less, or when the loop condition finds bits it
        // treats as error or hang-up.
        ReceiveThreadCleanup();
    }

    private unsafe void SendJoinMulticastGroupRequest(uint multicastGroupAddress)
    {
        IpMReq* request = stackalloc IpMReq[1];
        request->MulticastGroupAddress = multicastGroupAddress;
        // The local address picks the interface, so the membership applies to this adapter only.
        request->InterfaceAddress = LocalIpAddress.Addr.Addr;
        if (Win32NativeMethods.SetSocketOption(_socket, SocketOptionLevel.IP, SocketOptionName.AddMembership, request,
            IpMReq.Size) == InvalidSocket)
        {
            var group = new IPAddress(multicastGroupAddress);
            var iface = new IPAddress(LocalIpAddress.Addr.Addr);
            // A failed join is only logged; the group stays in the set and is tried again on the
            // next socket.
            _log.UdpFailJoinMulticastGroup(group, iface);
        }
    }

    private unsafe void SendLeaveMulticastGroupRequest(uint multicastGroupAddress)
    {
        IpMReq* request = stackalloc IpMReq[1];
        request->MulticastGroupAddress = multicastGroupAddress;
        request->InterfaceAddress = LocalIpAddress.Addr.Addr;
        // The result is ignored, and the group has already left the set.
        Win32NativeMethods.SetSocketOption(_socket, SocketOptionLevel.IP, SocketOptionName.DropMembership, request,
            IpMReq.Size);
    }

    private async Task ReceiveThreadCleanup()
    {
        // A requested cancellation means the port is shutting down for good, so the callback is
        // told to disconnect everything.
        if (ReconnectCancellation.IsCancellationRequested)
            _udpPortCallback.SendDisconnectAll();
        PortInitialized = false;
        if (_socket != InvalidSocket)
        {
            Win32NativeMethods.ShutdownSocket(_socket, SocketShutdown.Both);
            Win32NativeMethods.CloseSocket(_socket);
            _socket = InvalidSocket;
        }

        if (!ReconnectCancellation.IsCancellationRequested)
        {
            try
            {
                // Cancelling the token ends this five-second wait early, and the check below then
                // skips the restart.
                await Task.Delay(5000, ReconnectCancellation.Token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (AggregateException ae) when (ae.InnerExceptions is { Count: 1 } && ae.InnerExceptions[0] is TaskCanceledException)
            {
            }

            if (!ReconnectCancellation.IsCancellationRequested)
            {
                // The new thread replaces _receiveThread and repeats the whole setup, starting
                // from socket creation.
                _receiveThread = new Thread(ReceiveThreadProc) { Name = "Native UDP Receive Thread for " + new IPAddress(IpAddress) };
                _receiveThread.Start();
            }
        }
    }
}
