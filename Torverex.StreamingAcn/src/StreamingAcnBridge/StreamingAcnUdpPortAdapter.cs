/*
 * Adapts a NativeUdpPort for Streaming ACN use: sends, multicast joins and leaves, and send-buffer
 * reclamation pass straight through to the port. Address, port number, network id and device info
 * are fixed fields. Disposal runs once, from Dispose or the finalizer, and releases the port and
 * an unmanaged send buffer.
 */
using System;
using System.Net;
using Microsoft.Extensions.Logging;
using ODos4r1mPmyQrqu9OKl;
using Torverex.StreamingAcn;
using Torverex.StreamingAcn.Properties;
using Torverex.Fundamentals.Memory;
using Torverex.Fundamentals.Information;
using Torverex.Devices.Net;

namespace StreamingAcnBridge
{
	internal sealed partial class StreamingAcnUdpPortAdapter : IUdpPortCallback, IDisposable
	{
		private readonly IInstanceInformationProvider instanceInformationProvider;

		private readonly ILogger logger;

		private readonly NativeUdpPort udpPort;

		private readonly Unmanaged<SendBuffer> sendBuffer;

		private readonly StreamingAcnUniverseImplementationRepository universeRepository;

		/// <summary>
		/// Guards Dispose(bool) so that a second call, or the finalizer after an explicit Dispose,
		/// releases nothing twice.
		/// </summary>
		private bool disposed;

		private readonly uint ipAddress;

		private readonly uint portNumber;

		private readonly uint networkId;

		private readonly DeviceInfo deviceInfo;

		public uint IpAddress
		{
			get
			{
				return ipAddress;
			}
		}

		public uint PortNumber
		{
			get
			{
				return portNumber;
			}
		}

		public uint NetworkId
		{
			get
			{
				return networkId;
			}
		}

		public DeviceInfo DeviceInfo
		{
			get
			{
				return deviceInfo;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// The finalizer would only repeat the teardown that has just run.
			GC.SuppressFinalize(this);
		}

		public unsafe void HandleReceivedLocalMessage(byte* buffer, int receivedLength)
		{
		}

		public void SendDisconnectAll()
		{
		}

		~StreamingAcnUdpPortAdapter()
		{
			Dispose(false);
		}

		public override string ToString()
		{
			// new IPAddress(uint) treats the stored value as an IPv4 address for display.
			return string.Format(ResourceLookup.Strings.Get(0), new IPAddress(IpAddress), DeviceInfo.Name);
		}

		public unsafe bool SendMessage(SendBuffer* buffer)
		{
			return udpPort.SendMessage(buffer);
		}

		public unsafe bool SendMessageAsync(SendBuffer* buffer)
		{
			return udpPort.SendMessageAsync(buffer);
		}

		public void JoinMulticastGroup(uint multicastGroupAddress)
		{
			udpPort.JoinMulticastGroup(multicastGroupAddress);
		}

		public void LeaveMulticastGroup(uint multicastGroupAddress)
		{
			udpPort.LeaveMulticastGroup(multicastGroupAddress);
		}

		public void ReclaimSendBuffers()
		{
			udpPort.ReclaimSendBuffers();
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				instanceInformationProvider.InstanceNameChanged -= OnInstanceNameChanged;
				// Read before udpPort.Dispose() so the warning below can still name the address.
				string portAddress = new IPAddress(udpPort.IpAddress).ToString();
				udpPort.Dispose();
				disposed = true;
				sendBuffer.Dispose();
				// Logging only happens on explicit disposal, because managed objects such as the
				// logger may already be finalized when the finalizer runs.
				if (disposing)
				{
					LoggerExtensions.LogWarning(logger, Resources.DisablingStreamingAcnPort, portAddress, DeviceInfo.Name);
				}
			}
		}
	}
}
