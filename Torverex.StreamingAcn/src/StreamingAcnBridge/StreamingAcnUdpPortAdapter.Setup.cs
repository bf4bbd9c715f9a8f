using System;
using System.Net;
using Microsoft.Extensions.Logging;
using Torverex.StreamingAcn;
using Torverex.StreamingAcn.Properties;
using Torverex.Fundamentals.Memory;
using Torverex.Fundamentals.Information;
using Torverex.Devices.Net;

namespace StreamingAcnBridge
{
	internal sealed partial class StreamingAcnUdpPortAdapter
	{
		/// <summary>
		/// The UDP port of Streaming ACN (ACN-SDT multicast port).
		/// </summary>
		internal const ushort StreamingAcnUdpPort = 5568;

		/// <summary>
		/// Opens the Streaming ACN port on one local address. The send buffer holds the universe
		/// discovery message; the UDP port is opened last, as its receive thread sends the first
		/// discovery message.
		/// </summary>
		/// <param name="ipAddress">The local address (network byte order, port not used).</param>
		/// <param name="subnetMask">The subnet mask of the local address (network byte order).</param>
		public StreamingAcnUdpPortAdapter(ILogger logger, IInstanceInformationProvider instanceInformationProvider, StreamingAcnUniverseImplementationRepository universeRepository,
			DeviceInfo deviceInfo, SockAddrIn ipAddress, SockAddrIn subnetMask)
		{
			this.logger = logger;
			this.instanceInformationProvider = instanceInformationProvider;
			this.universeRepository = universeRepository;
			this.deviceInfo = deviceInfo;
			this.ipAddress = ipAddress.Addr.Addr;
			this.portNumber = StreamingAcnUdpPort;
			this.networkId = ipAddress.Addr.Addr & subnetMask.Addr.Addr;
			SubnetMask = subnetMask.Addr.Addr;

			sendBuffer = new Unmanaged<SendBuffer>(1);

			instanceInformationProvider.InstanceNameChanged += OnInstanceNameChanged;

			logger.LogInformation(Resources.EnablingStreamingAcnPort, new IPAddress(IpAddress).ToString(), DeviceInfo.Name);
			udpPort = NativeUdpPort.Create(logger, this, ipAddress, subnetMask, StreamingAcnUdpPort, deviceInfo.Name);
			// The receive thread may ask for the first discovery message before the port is set.
			if (discoveryPending)
			{
				SendDiscoveryMessage();
			}
		}

		private volatile bool discoveryPending;

		public uint SubnetMask { get; }

		/// <summary>
		/// Sends the universe discovery message listing the output universes of this instance.
		/// </summary>
		public unsafe void SendDiscoveryMessage()
		{
			if (disposed)
			{
				return;
			}
			if (udpPort == null)
			{
				discoveryPending = true;
				return;
			}
			discoveryPending = false;
			lock (sendBuffer)
			{
				for (var page = 0; universeRepository.PrepareDiscoveryMessage(sendBuffer.Item, page); page++)
				{
					udpPort.SendMessage(sendBuffer.Item);
				}
			}
		}

		/// <summary>
		/// Received Streaming ACN data is not used.
		/// </summary>
		public unsafe void HandleReceivedMessage(SockAddrIn* senderIp, byte* buffer, int receivedLength)
		{
		}

		/// <summary>
		/// The source name follows the instance name.
		/// </summary>
		private void OnInstanceNameChanged(object sender, EventArgs e)
		{
			universeRepository.UpdateSourceName();
		}
	}
}
