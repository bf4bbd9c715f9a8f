/*
 * Turns socket Begin/End connect, send and receive calls into Tasks through
 * Task.Factory.FromAsync. Each Begin call runs immediately, so the operation starts before the
 * Task is awaited, and a failure inside Begin is thrown synchronously.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Torverex.Devices.Interfaces.Serial.Telnet;

internal static class SocketConnectionExtensions
{
	public static Task ConnectAsync(this Socket socket, EndPoint endpoint)
	{
		if (endpoint == null || socket == null)
		{
			// Thrown without a parameter name, whichever argument is null.
			throw new ArgumentNullException();
		}
		return Task.Factory.FromAsync(socket.BeginConnect(endpoint, null, socket), socket.EndConnect);
	}

	public static Task<int> SendAsync(this Socket socket, byte[] buffer, int offset, int size)
	{
		if (buffer == null || socket == null)
		{
			throw new ArgumentNullException();
		}
		return Task.Factory.FromAsync(socket.BeginSend(buffer, offset, size, SocketFlags.None, null, socket), socket.EndSend);
	}

	public static Task<int> ReceiveAsync(this Socket socket, byte[] recvbuf, int offset, int maxSize)
	{
		if (recvbuf == null || socket == null)
		{
			throw new ArgumentNullException();
		}
		// A non-positive maxSize or an empty buffer is rejected before any receive starts.
		if (maxSize <= 0 || recvbuf.Length == 0)
		{
			throw new ArgumentException(Resources.SocketConnectionExtensions_ReceiveInvalidReadSize);
		}
		// Limits the read to the buffer length. For example, a 512-byte buffer with maxSize 1024
		// requests 512 bytes.
		int arg = Math.Min(recvbuf.Length, maxSize);
		return Task.Factory.FromAsync(socket.BeginReceive(recvbuf, offset, arg, SocketFlags.None, null, null), socket.EndReceive);
	}
}
