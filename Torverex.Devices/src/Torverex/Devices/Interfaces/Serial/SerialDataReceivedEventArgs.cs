/*
 * Carries one batch of bytes read from a serial interface, with the port index and optional
 * per-byte receive flags; PcUartSerialInterface always passes port 0 and null flags.
 */
using System;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;

namespace Torverex.Devices.Interfaces.Serial;

public sealed class SerialDataReceivedEventArgs : EventArgs
{
	private readonly int port;

	private readonly byte[] buffer;

	private readonly SerialRxDataFlags[] receiveFlags;

	public int Port => port;

	public byte[] Buffer => buffer;

	public SerialRxDataFlags[] ReceiveFlags => receiveFlags;

	public SerialDataReceivedEventArgs(int port, byte[] buffer, SerialRxDataFlags[] receiveFlags)
	{
		this.port = port;
		this.buffer = buffer;
		this.receiveFlags = receiveFlags;
	}
}
