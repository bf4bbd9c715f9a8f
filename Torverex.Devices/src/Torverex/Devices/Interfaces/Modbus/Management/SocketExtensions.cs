/*
 * Wraps the Socket Begin/End pairs for connect, send and receive in Tasks through
 * Task.Factory.FromAsync, so callers can await them. Each method checks its arguments before the
 * operation starts.
 */
namespace Torverex.Devices.Interfaces.Modbus.Management
{
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading.Tasks;

  internal static class SocketExtensions
  {
    public static Task ConnectAsync(this Socket socket, EndPoint remoteEndPoint)
    {
      if (remoteEndPoint == null || socket == null)
      {
        // Thrown without a parameter name for either null argument, before BeginConnect runs.
        throw new ArgumentNullException();
      }

      return Task.Factory.FromAsync(
        socket.BeginConnect(remoteEndPoint, null, socket),
        socket.EndConnect);
    }

    public static Task<Int32> SendAsync(this Socket socket, byte[] buffer, int offset, int size)
    {
      if (buffer == null || socket == null)
      {
        throw new ArgumentNullException();
      }

      // The task's result is the byte count returned by EndSend.
      return Task<Int32>.Factory.FromAsync(
        socket.BeginSend(buffer, offset, size, SocketFlags.None, null, socket),
        socket.EndSend);
    }

    public static Task<Int32> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int size)
    {
      if (buffer == null || socket == null)
      {
        throw new ArgumentNullException();
      }

      // A zero or negative size, or an empty buffer, throws ArgumentException.
      if (size <= 0 || buffer.Length == 0)
      {
        throw new ArgumentException("size");
      }

      // Caps the length at the buffer size: size 4096 with a 256-byte buffer reads at most 256
      // bytes.
      int bufferSize = Math.Min(buffer.Length, size);

      // The result is the byte count from EndReceive; 0 means the remote side closed the
      // connection.
      return Task<int>.Factory.FromAsync(
        socket.BeginReceive(buffer, offset, bufferSize, SocketFlags.None, null, null),
        socket.EndReceive);
    }
  }
}
