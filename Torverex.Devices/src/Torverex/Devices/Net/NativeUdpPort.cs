using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Torverex.Devices.Net;

/// <summary>
/// Base of the UDP ports on native sockets: the derived class owns the receive socket and its
/// thread, this class holds the addresses, the reconnect state and the sending side.
/// </summary>
public abstract class NativeUdpPort : IDisposable
{
    private readonly object _sendLock = new();
    private Socket? _sendSocket;
    private bool _disposed;

    /// <param name="ipAddress">The local address (network byte order).</param>
    /// <param name="subnetMask">The subnet mask (network byte order).</param>
    /// <param name="port">The local port in host byte order.</param>
    protected NativeUdpPort(SockAddrIn ipAddress, SockAddrIn subnetMask, ushort port)
    {
        LocalIpAddress = new SockAddrIn(ipAddress.Addr, (ushort)IPAddress.HostToNetworkOrder((short)port));
        SubnetMask = subnetMask;
        ReconnectCancellation = new CancellationTokenSource();
    }

    ~NativeUdpPort() => Dispose(false);

    /// <summary>
    /// Creates the port that fits the running system: libc sockets on Unix, Winsock on Windows.
    /// The receive thread starts at once.
    /// </summary>
    public static NativeUdpPort Create(ILogger logger, IUdpPortCallback udpPortCallback, SockAddrIn ipAddress, SockAddrIn subnetMask, ushort port, string adapterName)
    {
        if (OperatingSystem.IsWindows())
            return new Win32UdpPort(logger, udpPortCallback, ipAddress, subnetMask, port, adapterName);
        return new UnixUdpPort(logger, udpPortCallback, ipAddress, subnetMask, port, adapterName);
    }

    /// <summary>
    /// The local address in network byte order.
    /// </summary>
    public uint IpAddress => LocalIpAddress.Addr.Addr;

    /// <summary>
    /// The local address and port (network byte order).
    /// </summary>
    public SockAddrIn LocalIpAddress { get; }

    public SockAddrIn SubnetMask { get; }

    /// <summary>
    /// True while the receive socket is open.
    /// </summary>
    protected bool PortInitialized { get; set; }

    /// <summary>
    /// True after a failed start, until the port comes up again.
    /// </summary>
    protected bool FailRetrying { get; set; }

    /// <summary>
    /// Cancelled on dispose; ends the reconnect loop of the receive thread.
    /// </summary>
    protected CancellationTokenSource ReconnectCancellation { get; }

    /// <summary>
    /// The current receive thread, for derived classes that keep it here.
    /// </summary>
    protected Thread? ReceiveThread { get; set; }

    public abstract void JoinMulticastGroup(uint multicastGroupAddress);

    public abstract void LeaveMulticastGroup(uint multicastGroupAddress);

    /// <summary>
    /// Wakes the receive thread so that it closes the socket.
    /// </summary>
    protected abstract void CloseAsync();

    /// <summary>
    /// Waits until the receive thread has ended.
    /// </summary>
    protected virtual void WaitForClose() => ReceiveThread?.Join();

    /// <summary>
    /// Sends the datagram to buffer->Receiver; false when it could not be sent.
    /// </summary>
    public unsafe bool SendMessage(SendBuffer* buffer)
    {
        if (buffer == null || buffer->UsedLength <= 0 || buffer->UsedLength > SendBuffer.BufferSize)
            return false;

        var target = new IPEndPoint(new IPAddress(buffer->Receiver.Addr.Addr), (ushort)IPAddress.NetworkToHostOrder((short)buffer->Receiver.Port));
        var data = new ReadOnlySpan<byte>(buffer->Buffer, buffer->UsedLength);
        lock (_sendLock)
        {
            try
            {
                var socket = GetSendSocket();
                return socket != null && socket.SendTo(data, SocketFlags.None, target) == buffer->UsedLength;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Sends the datagram; the buffer may be reused once ReclaimSendBuffers has run. This
    /// implementation sends at once, so buffers are free on return.
    /// </summary>
    public unsafe bool SendMessageAsync(SendBuffer* buffer) => SendMessage(buffer);

    /// <summary>
    /// Releases the buffers of completed asynchronous sends.
    /// </summary>
    public void ReclaimSendBuffers()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;
        _disposed = true;

        ReconnectCancellation.Cancel();
        CloseAsync();
        if (disposing)
        {
            WaitForClose();
            lock (_sendLock)
            {
                _sendSocket?.Dispose();
                _sendSocket = null;
            }
        }
    }

    private Socket? GetSendSocket()
    {
        if (_disposed)
            return null;
        if (_sendSocket == null)
        {
            var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
            {
                EnableBroadcast = true,
                Ttl = 128
            };
            socket.Bind(new IPEndPoint(new IPAddress(IpAddress), 0));
            _sendSocket = socket;
        }
        return _sendSocket;
    }
}
