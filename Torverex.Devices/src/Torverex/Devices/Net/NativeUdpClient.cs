using System.Net;
using System.Net.Sockets;

namespace Torverex.Devices.Net;

/// <summary>
/// Blocking UDP client of the ENet ports: one socket bound to the local address, used for
/// receiving and for sending. Receive waits at most <see cref="ReceiveTimeout"/> and then returns
/// 0, so a receive loop sees its stop flag without the socket being closed under it.
/// </summary>
public sealed class NativeUdpClient : IDisposable
{
    /// <summary>
    /// Longest wait of one Receive call, in milliseconds.
    /// </summary>
    public const int ReceiveTimeout = 100;

    private readonly Socket _socket;
    private volatile bool _disposed;

    /// <param name="localEndPoint">Address and port to bind.</param>
    /// <param name="receiveBufferSize">Socket receive buffer in bytes (the system may cap it).</param>
    /// <param name="sendBufferSize">Socket send buffer in bytes (the system may cap it).</param>
    /// <param name="enableBroadcast">Allow sending to broadcast addresses.</param>
    /// <param name="reuseAddress">Allow other sockets to bind the same address and port.</param>
    public NativeUdpClient(IPEndPoint localEndPoint, int receiveBufferSize, int sendBufferSize, bool enableBroadcast, bool reuseAddress)
    {
        _socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        try
        {
            if (reuseAddress)
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.ReceiveBufferSize = receiveBufferSize;
            _socket.SendBufferSize = sendBufferSize;
            _socket.EnableBroadcast = enableBroadcast;
            _socket.Ttl = 128;
            _socket.Bind(localEndPoint);
        }
        catch
        {
            _socket.Dispose();
            throw;
        }
    }

    public IPEndPoint LocalEndPoint => (IPEndPoint)_socket.LocalEndPoint!;

    /// <summary>
    /// Copies the next datagram into buffer and its sender into remoteEndPoint. Returns its
    /// length, 0 when none arrived within <see cref="ReceiveTimeout"/>, -1 once disposed.
    /// </summary>
    public int Receive(ref IPEndPoint remoteEndPoint, byte[] buffer)
    {
        if (_disposed)
            return -1;
        try
        {
            if (!_socket.Poll(ReceiveTimeout * 1000, SelectMode.SelectRead))
                return 0;
            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            int size = _socket.ReceiveFrom(buffer, ref sender);
            remoteEndPoint = (IPEndPoint)sender;
            return size;
        }
        catch (ObjectDisposedException)
        {
            return -1;
        }
    }

    /// <summary>
    /// Sends the first length bytes of data; returns the bytes sent, 0 once disposed.
    /// </summary>
    public int Send(byte[] data, int length, IPEndPoint receiver)
    {
        if (_disposed)
            return 0;
        try
        {
            return _socket.SendTo(data, 0, length, SocketFlags.None, receiver);
        }
        catch (ObjectDisposedException)
        {
            return 0;
        }
    }

    public void Dispose()
    {
        _disposed = true;
        _socket.Dispose();
    }
}
