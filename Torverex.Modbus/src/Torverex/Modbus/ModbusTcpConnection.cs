namespace Torverex.Modbus
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Torverex.Modbus.Devices;

	/// <summary>
	/// Carries the requests of one <see cref="ModbusTcpDevice"/> to its IP address and port: each
	/// PDU raised through SendDataFrameToDevice goes out behind an MBAP header, and the PDU of each
	/// answer with the same transaction identifier is handed back to the device. The device is
	/// polled by a group of its own, as a serial bus is.
	/// </summary>
	internal sealed class ModbusTcpConnection : IDisposable
	{
		/// <summary>
		/// Transaction identifier, protocol identifier, length and unit identifier.
		/// </summary>
		private const Int32 MbapHeaderSize = 7;

		/// <summary>
		/// The unit identifier of a device reached directly over TCP.
		/// </summary>
		private const Byte UnitId = 0xFF;

		private const Int32 ConnectTimeoutMilliseconds = 2000;

		private readonly object syncRoot = new object();

		private readonly ModbusTcpDevice device;

		private readonly SerialBusGroup pollGroup;

		private TcpClient client;

		private NetworkStream stream;

		private UInt16 transactionId;

		private volatile bool isDisposed;

		public ModbusTcpConnection(ModbusTcpDevice device)
		{
			this.device = device;
			device.SendDataFrameToDevice += OnSendDataFrameToDevice;
			pollGroup = new SerialBusGroup(device.Id);
			pollGroup.AddDevice(device);
		}

		public void Dispose()
		{
			device.SendDataFrameToDevice -= OnSendDataFrameToDevice;
			pollGroup.RemoveDevice(device);
			pollGroup.Dispose();

			isDisposed = true;
			// Closed outside the lock too, so that a connect still waiting on the polling thread
			// ends at once.
			client?.Close();
			lock (syncRoot)
			{
				Close();
			}
		}

		/// <summary>
		/// Connects on the first request and after a lost connection, on the polling thread. A
		/// request that cannot be sent gets no answer, so it ends by its response timeout.
		/// </summary>
		private void OnSendDataFrameToDevice(Object sender, DataFameEventArgs e)
		{
			lock (syncRoot)
			{
				try
				{
					if (isDisposed)
					{
						return;
					}

					if (client == null)
					{
						client = new TcpClient { NoDelay = true };
						// An unreachable device holds the polling thread no longer than this.
						if (!client.ConnectAsync(device.IpAddress, (Int32)device.PortNo).Wait(ConnectTimeoutMilliseconds))
						{
							throw new TimeoutException();
						}
						stream = client.GetStream();
						new Thread(ReceiveLoop) { Name = "ModbusTcpReceive", IsBackground = true }.Start(stream);
					}

					Byte[] pdu = e.DataFrameBytes;
					Byte[] frame = new Byte[MbapHeaderSize + pdu.Length];
					transactionId++;
					frame[0] = (Byte)(transactionId >> 8);
					frame[1] = (Byte)transactionId;
					// The length counts the unit identifier and the PDU; the protocol identifier
					// stays 0.
					frame[4] = (Byte)((pdu.Length + 1) >> 8);
					frame[5] = (Byte)(pdu.Length + 1);
					frame[6] = UnitId;
					Array.Copy(pdu, 0, frame, MbapHeaderSize, pdu.Length);
					stream.Write(frame, 0, frame.Length);
				}
				catch (Exception)
				{
					Close();
				}
			}
		}

		/// <summary>
		/// Reads answers until the connection ends. An answer to an earlier request, or one from
		/// another protocol or unit, is dropped.
		/// </summary>
		private void ReceiveLoop(Object state)
		{
			NetworkStream networkStream = (NetworkStream)state;
			Byte[] header = new Byte[MbapHeaderSize];
			try
			{
				while (ReadExactly(networkStream, header, header.Length))
				{
					Int32 length = (header[4] << 8) | header[5];
					if (length < 2 || length > 254)
					{
						break;
					}

					Byte[] pdu = new Byte[length - 1];
					if (!ReadExactly(networkStream, pdu, pdu.Length))
					{
						break;
					}

					UInt16 answerId = (UInt16)((header[0] << 8) | header[1]);
					if (answerId == transactionId && header[2] == 0 && header[3] == 0 && header[6] == UnitId)
					{
						device.ReceiveDataFrameFromDevice(pdu);
					}
				}
			}
			catch (Exception)
			{
			}

			lock (syncRoot)
			{
				// Only the connection this loop served is closed; a newer one stays open.
				if (stream == networkStream)
				{
					Close();
				}
			}
		}

		private static bool ReadExactly(NetworkStream networkStream, Byte[] buffer, Int32 count)
		{
			Int32 read = 0;
			while (read < count)
			{
				Int32 n = networkStream.Read(buffer, read, count - read);
				if (n == 0)
				{
					return false;
				}

				read += n;
			}

			return true;
		}

		private void Close()
		{
			client?.Close();
			client = null;
			stream = null;
		}
	}
}
