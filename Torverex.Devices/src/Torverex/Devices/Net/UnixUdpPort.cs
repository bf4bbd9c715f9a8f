/*
 * Runs a UDP endpoint on Unix through direct libc calls. A dedicated receive thread creates a
 * non-blocking socket bound to the port on any address, optionally tied to a named adapter, and
 * also creates a pipe whose only job is to wake that thread for shutdown. The thread polls both
 * descriptors, drains each ready datagram and hands it to the callback, sending packets from the
 * port's own address to a separate local handler. Multicast memberships are kept in a locked set
 * so they can be replayed on each new socket. When the loop ends or setup fails, cleanup closes
 * the descriptors and, unless reconnection was cancelled, starts a fresh thread after a
 * five-second delay.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Torverex.Devices.Net;

internal static partial class UnixNativeMethods
{
    /// <summary>
    /// Thin libc bindings; the callers below treat a return of -1 as failure, which is the usual
    /// libc convention for these calls.
    /// </summary>
    [LibraryImport("libc", EntryPoint = "read")]
    public static unsafe partial nint Read(int fd, void* buf, nint count);

    [LibraryImport("libc", EntryPoint = "write")]
    public static unsafe partial nint Write(int fd, void* buf, nint count);

    [LibraryImport("libc", EntryPoint = "fcntl")]
    public static partial int Fcntl(int fd, int cmd, int arg);

    [LibraryImport("libc", EntryPoint = "ioctl")]
    public static unsafe partial int IoCtl(int fd, nint request, void* arg);

    [LibraryImport("libc", EntryPoint = "pipe2")]
    public static unsafe partial int Pipe2(int* fds, int flags);

    [LibraryImport("libc", EntryPoint = "poll")]
    public static unsafe partial int Poll(PollFdUnix* fds, nint nfds, int timeout);

    [LibraryImport("libc", EntryPoint = "socket")]
    public static partial int CreateSocket(int domain, SocketType type, ProtocolType protocol);

    [LibraryImport("libc", EntryPoint = "setsockopt")]
    public static unsafe partial int SetSocketOption(int sockfd, int level, int optname, void* optval, int optlen);

    [LibraryImport("libc", EntryPoint = "shutdown")]
    public static partial int ShutdownSocket(int sockfd, SocketShutdown how);

    [LibraryImport("libc", EntryPoint = "close")]
    public static partial int Close(int fd);

    [LibraryImport("libc", EntryPoint = "bind")]
    public static unsafe partial int Bind(int sockfd, SockAddrIn* addr, int namelen);

    [LibraryImport("libc", EntryPoint = "sendto")]
    public static unsafe partial nint SendTo(int sockfd, void* buf, nint len, int flags, SockAddrIn* destAddr, int addrlen);

    [LibraryImport("libc", EntryPoint = "recvfrom")]
    public static unsafe partial nint RecvFrom(int sockfd, void* buf, nint len, int flags, SockAddrIn* srcAddr, ref int addrlen);
}

internal sealed partial class UnixUdpPort : NativeUdpPort
{
    /// <summary>
    /// The same value marks "no socket open" and matches libc's failure return from socket, so one
    /// comparison covers both cases.
    /// </summary>
    private const int InvalidSocket = -1;

    private readonly string _adapterName;
    /// <summary>
    /// Two ints filled by pipe2. Index 0 is the read end polled by the receive thread, and index 1
    /// is the write end used by CloseAsync. The checks elsewhere treat zero as "not open".
    /// </summary>
    private readonly Unmanaged<int> _closePipeFileDescriptors;
    private readonly UdpLog _log;
    /// <summary>
    /// Every group requested and not yet left. Guarded by locking the set itself, because callers
    /// and the receive thread both read or change it.
    /// </summary>
    private readonly HashSet<uint> _multicastGroups = [];
    private readonly IUdpPortCallback _udpPortCallback;
    /// <summary>
    /// Created, polled and closed by the receive thread; holds InvalidSocket whenever no socket is
    /// open.
    /// </summary>
    private int _socket;
    /// <summary>
    /// Replaced by ReceiveThreadCleanup on each reconnect, so it always refers to the most recently
    /// started receive thread.
    /// </summary>
    private Thread? _receiveThread;

    public UnixUdpPort(ILogger logger, IUdpPortCallback udpPortCallback, SockAddrIn ipAddress, SockAddrIn subnetMask, ushort port, string adapterName)
        : base(ipAddress, subnetMask, port)
    {
        _log = new UdpLog(logger);
        _udpPortCallback = udpPortCallback;
        _adapterName = adapterName;
        _closePipeFileDescriptors = new Unmanaged<int>(2);
        _socket = InvalidSocket;

        // The constructor never touches the socket itself: all setup runs on this thread, so a
        // setup failure does not throw here but leads to a delayed retry.
        _receiveThread = new Thread(ReceiveThreadProc)
        {
            Name = $"Native UDP Receive Thread for {new IPAddress(ipAddress.Addr.Addr)}"
        };
        _receiveThread.Start();
    }

    public override void JoinMulticastGroup(uint multicastGroupAddress)
    {
        lock (_multicastGroups)
        {
            // Add returns false for a duplicate, so a group is joined at most once. A group
            // recorded before the socket exists is still joined later, when the receive thread
            // replays the set.
            if (_multicastGroups.Add(multicastGroupAddress))
                SendJoinMulticastGroupRequest(multicastGroupAddress);
        }
    }

    public override void LeaveMulticastGroup(uint multicastGroupAddress)
    {
        lock (_multicastGroups)
        {
            // Leaving a group that was never recorded does nothing.
            if (_multicastGroups.Remove(multicastGroupAddress))
                SendLeaveMulticastGroupRequest(multicastGroupAddress);
        }
    }

    protected override unsafe void CloseAsync()
    {
        // Before initialization the pipe may not exist yet, so nothing is written.
        if (PortInitialized)
        {
            if (_closePipeFileDescriptors.Item[1] != 0)
            {
                // One byte makes the pipe's read end readable, so the blocked poll returns and the
                // loop exits on its index-0 check. The byte's value is never read.
                byte byteToSendOnClosePipe = 42; // Just something to get it out of the blocked poll
                UnixNativeMethods.Write(_closePipeFileDescriptors.Item[1], &byteToSendOnClosePipe, 1);
            }
        }
    }

    protected override void WaitForClose()
    {
        _receiveThread!.Join();
    }

    /// <summary>
    /// Each failing step closes the descriptor and sets socket to InvalidSocket, so a false result
    /// never leaves an open descriptor. A true result means the socket is configured, non-blocking
    /// and bound to bindAddress.
    /// </summary>
    private static unsafe bool CreateSocket(out int socket, SockAddrIn bindAddress, bool dontRoute, string? bindToDevice)
    {
        int trueInt = 1;
        // Every option value is passed by address with length 4, the size of an int.
        int sendBufferSize = 64 * 1024 * 1024;
        int recvBufferSize = 16 * 1024 * 1024;
        int ttl = 128;

        socket = UnixNativeMethods.CreateSocket(2, SocketType.Dgram, ProtocolType.Udp);
        if (socket == InvalidSocket)
        {
            socket = InvalidSocket;
            return false;
        }

        if (UnixNativeMethods.SetSocketOption(socket, 1, 6, &trueInt, 4) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        if (dontRoute && UnixNativeMethods.SetSocketOption(socket, 1, 5, &trueInt, 4) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        if (UnixNativeMethods.SetSocketOption(socket, 1, 7, &sendBufferSize, 4) == -1 ||
		    UnixNativeMethods.SetSocketOption(socket, 1, 8, &recvBufferSize, 4) == -1 ||
		    UnixNativeMethods.SetSocketOption(socket, 0, 2, &ttl, 4) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        const int fGetFl = 3;
        const int fSetFl = 4;
        const int soNonBlock = 2048;

        int flags;
        if ((flags = UnixNativeMethods.Fcntl(socket, fGetFl, 0)) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        // Keeps the existing status flags and adds soNonBlock, so RecvFrom returns -1 instead of
        // blocking once no datagram is queued. The drain loop in ReceiveThreadProc relies on this
        // to stop.
        flags = flags | soNonBlock;

        if (UnixNativeMethods.Fcntl(socket, fSetFl, flags) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        if (bindToDevice != null)
        {
            // ugly - we're filling a structure manually
            const int ifReqSize = 24;
            // Adds room for two pointers after the 24-byte request, for example 24 + 2 × 8 = 40
            // bytes in a 64-bit process. The whole zeroed buffer is later passed as the option
            // value.
            int ifReqAlignedSize = ifReqSize + 2 * IntPtr.Size;
            byte* ifReq = stackalloc byte[ifReqAlignedSize];

            var bytes = Encoding.ASCII.GetBytes(bindToDevice);
            var ifReqSpan = new Span<byte>(ifReq, ifReqAlignedSize);
            ifReqSpan.Clear();
            // The buffer was cleared first and at most 15 name bytes are copied, so the name
            // always ends with a zero byte within the first 16 bytes.
            bytes.AsSpan(0, Math.Min(15, bytes.Length)).CopyTo(ifReqSpan); // Copy interface name into ifr_ifrn

            const int ifNameIndex = 0x8933;
            // The ioctl result is not checked; only a failure of the following setsockopt aborts
            // creation.
            UnixNativeMethods.IoCtl(socket, ifNameIndex, ifReq);

            const int soBindToDevice = 25;

            if (UnixNativeMethods.SetSocketOption(socket, 1, soBindToDevice, ifReq, ifReqAlignedSize) == -1)
            {
                UnixNativeMethods.Close(socket);
                socket = InvalidSocket;
                return false;
            }
        }

        // Copies the bind address into unmanaged memory so Bind receives a stable pointer, with
        // AllocatedSize as the address length.
        using var address = new Unmanaged<SockAddrIn>(1);
        (*address.Item).Family = bindAddress.Family;
        (*address.Item).Port = bindAddress.Port;
        (*address.Item).Addr = new InAddr(bindAddress.Addr.Addr);

        if (UnixNativeMethods.Bind(socket, address.Item, address.AllocatedSize) == -1)
        {
            UnixNativeMethods.Close(socket);
            socket = InvalidSocket;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every exit path, including a failed setup, ends in ReceiveThreadCleanup, which may start the
    /// next receive thread.
    /// </summary>
    private unsafe void ReceiveThreadProc()
    {
        using var receiveAddress = new Unmanaged<SockAddrIn>(1);
        using var receiveBuffer = new Unmanaged<byte>(2048);
        using var pollDescriptors = new Unmanaged<PollFdUnix>(2);

        var localIp = new IPAddress(IpAddress).ToString();

        // FailRetrying limits the failure log to the first attempt in a run of failures instead of
        // one entry per five-second retry.
        if (!CreateSocket(out _socket, new SockAddrIn(InAddr.Any, LocalIpAddress.Port), true, _adapterName))
        {
            if (!FailRetrying)
            {
                _log.UdpFailCreateSocket(localIp);
                FailRetrying = true;
            }

            // DoCleanup runs synchronously before the first await. The discarded task then waits
            // and restarts on its own while this thread returns.
            _ = ReceiveThreadCleanup();
            return;
        }

        if (UnixNativeMethods.Pipe2(_closePipeFileDescriptors.Item, 2048) == -1)
        {
            _log.UdpFailCreatePipe(localIp);
            _ = ReceiveThreadCleanup();
            return;
        }

        // The loop checks index 0 first, so a close request wins over pending datagrams.
        pollDescriptors.Item[0].FileDescriptor = _closePipeFileDescriptors.Item[0];
        pollDescriptors.Item[1].FileDescriptor = _socket;

        const int pollIn = 1;
        pollDescriptors.Item[0].Events = pollIn;
        pollDescriptors.Item[1].Events = pollIn;

        // Set only after both descriptors exist, because CloseAsync writes to the pipe only while
        // this is true.
        PortInitialized = true;

        // After a run of failures, recovery is logged; otherwise the discovery message is sent.
        // Any exception from sending it is swallowed so it cannot stop reception.
        if (FailRetrying)
        {
            _log.UdpRecovered(localIp, _adapterName);
            FailRetrying = false;
        }
        else
        {
            try
            {
                _udpPortCallback.SendDiscoveryMessage();
            }
            catch (Exception)
            {
            }
        }

        // Replays every recorded membership, since memberships belong to the socket and a newly
        // created socket starts with none.
        lock (_multicastGroups)
        {
            foreach (uint multicastGroupAddress in _multicastGroups)
                SendJoinMulticastGroupRequest(multicastGroupAddress);
        }

        // A timeout of -1 waits without limit, so poll returns only when a descriptor is ready or
        // the call fails.
        while (UnixNativeMethods.Poll(pollDescriptors.Item, 2, -1) != 0)
        {
            if ((pollDescriptors.Item[0].ReturnedEvents & pollIn) != 0)
                break;

            if ((pollDescriptors.Item[1].ReturnedEvents & pollIn) != 0)
            {
                // Drains every queued datagram before polling again. On the non-blocking socket
                // RecvFrom returns -1 once the queue is empty, which ends this loop.
                while (true)
                {
                    // Reset on each pass because recvfrom overwrites it with the length of the
                    // sender address.
                    int fromSize = SockAddrIn.Size;
                    int result = (int)UnixNativeMethods.RecvFrom(_socket, receiveBuffer.Item, receiveBuffer.AllocatedSize, 0, receiveAddress.Item, ref fromSize);
                    if (result == -1)
                        break;

                    try
                    {
                        // Packets whose source address equals this port's own address go to the
                        // local handler without a sender; all others include the sender address.
                        if ((*receiveAddress.Item).Addr.Addr != LocalIpAddress.Addr.Addr)
                            _udpPortCallback.HandleReceivedMessage(receiveAddress.Item, receiveBuffer.Item, result);
                        else
                            _udpPortCallback.HandleReceivedLocalMessage(receiveBuffer.Item, result);
                    }
                    catch (Exception e)
                    {
                        // A callback exception is logged with the sender, and draining continues
                        // with the next datagram.
                        var sender = new IPAddress((*receiveAddress.Item).Addr.Addr);
                        _log.UdpReceiveError(e, sender, e.Message);
                    }
                }
            }

            pollDescriptors.Item[0].ReturnedEvents = 0;
            pollDescriptors.Item[1].ReturnedEvents = 0;
        }

        _ = ReceiveThreadCleanup();
    }

    /// <summary>
    /// The request carries the group, this port's address as the interface and index 0. A failure
    /// is only logged, and the group stays recorded for replay on the next socket.
    /// </summary>
    private unsafe void SendJoinMulticastGroupRequest(uint multicastGroupAddress)
    {
        IpMReqN* ipmreqn = stackalloc IpMReqN[1];
        ipmreqn->MulticastGroupAddress = multicastGroupAddress;
        ipmreqn->InterfaceAddress = LocalIpAddress.Addr.Addr;
        ipmreqn->InterfaceIndex = 0;

        if (UnixNativeMethods.SetSocketOption(_socket, 0, 35, ipmreqn, IpMReqN.Size) == -1)
        {
            var groupAddress = new IPAddress(multicastGroupAddress);
            var interfaceAddress = new IPAddress(LocalIpAddress.Addr.Addr);
            _log.UdpFailJoinMulticastGroup(groupAddress, interfaceAddress);
        }
    }

    private unsafe void SendLeaveMulticastGroupRequest(uint multicastGroupAddress)
    {
        IpMReqN* ipmreqn = stackalloc IpMReqN[1];
        ipmreqn->MulticastGroupAddress = multicastGroupAddress;
        ipmreqn->InterfaceAddress = LocalIpAddress.Addr.Addr;
        ipmreqn->InterfaceIndex = 0;

        // Unlike joining, a failed leave is neither checked nor logged.
        UnixNativeMethods.SetSocketOption(_socket, 0, 36, ipmreqn, IpMReqN.Size);
    }

    /// <summary>
    /// Closes all descriptors, then waits five seconds and starts a new receive thread unless
    /// reconnection is cancelled. A cancellation during the wait is caught, and the second check
    /// then stops the restart.
    /// </summary>
    private async Task ReceiveThreadCleanup()
    {
        DoCleanup();

        if (!ReconnectCancellation.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(5000, ReconnectCancellation.Token);
            }
            catch (TaskCanceledException)
            {
                // Just catch and move on...
            }
            catch (AggregateException aggregateException) when (// Just catch TasKCanceledException and move on...
                aggregateException.InnerExceptions is { Count: 1 } innerExceptions &&
                innerExceptions[0] is TaskCanceledException)
            {
            }

            if (!ReconnectCancellation.IsCancellationRequested)
            {
                _receiveThread = new Thread(ReceiveThreadProc)
                {
                    Name = $"Native UDP Receive Thread for {new IPAddress(IpAddress)}"
                };
                _receiveThread.Start();
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Releases the unmanaged pipe-descriptor array only after the base class has finished its
        // own disposal.
        _closePipeFileDescriptors.Dispose();
    }

    private unsafe void DoCleanup()
    {
        // Peers are told to disconnect only on final shutdown; a cleanup before a retry skips
        // this.
        if (ReconnectCancellation.IsCancellationRequested)
        {
            // Signal all Ports on all devices to disconnect before...
            // closing down. This will cause an exception on the remote end,
            // but it's the only thing we can do.
            _udpPortCallback.SendDisconnectAll();
        }

        // Cleared before the descriptors are closed, so CloseAsync stops writing to the pipe.
        PortInitialized = false;
        if (_socket != InvalidSocket)
        {
            UnixNativeMethods.ShutdownSocket(_socket, SocketShutdown.Both);
            UnixNativeMethods.Close(_socket);
            _socket = InvalidSocket;
        }

        if (_closePipeFileDescriptors.Item[0] != 0)
            UnixNativeMethods.Close(_closePipeFileDescriptors.Item[0]);

        if (_closePipeFileDescriptors.Item[1] != 0)
            UnixNativeMethods.Close(_closePipeFileDescriptors.Item[1]);

        _closePipeFileDescriptors.Clear();
    }

    private sealed partial class UdpLog(ILogger logger)
    {
        /// <summary>
        /// The LoggerMessage source generator writes through this ILogger field, which is why the
        /// partial methods take no logger parameter.
        /// </summary>
        private ILogger _logger = logger;

        [LoggerMessage(EventId = 110, Level = LogLevel.Error, EventName = "UdpFailCreateSocket", Message = "Failed to create UDP socket for {localIp}. Retrying...")]
        public partial void UdpFailCreateSocket(string localIp);

        [LoggerMessage(EventId = 111, Level = LogLevel.Error, EventName = "UdpFailCreatePipe", Message = "Failed to create pipe to close socket for {localIp}.")]
        public partial void UdpFailCreatePipe(string localIp);

        [LoggerMessage(EventId = 112, Level = LogLevel.Information, EventName = "UdpRecovered", Message = "Communication was now successfully enabled for {localIp} on network adapter {adapter}.")]
        public partial void UdpRecovered(string localIp, string adapter);

        [LoggerMessage(EventId = 113, Level = LogLevel.Error, EventName = "UdpReceiveError", Message = "There was an error while processing a received UDP packet from {sender}. Message: {message}")]
        public partial void UdpReceiveError(Exception? exception, IPAddress sender, string message);

        [LoggerMessage(EventId = 114, Level = LogLevel.Error, EventName = "UdpFailJoinMulticastGroup", Message = "Failed to join the multicast group {group} with interface address {iface}.")]
        public partial void UdpFailJoinMulticastGroup(IPAddress group, IPAddress iface);
    }
}
