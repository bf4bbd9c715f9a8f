using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MQTTnet;
using MQTTnet.Packets;
using StreamingAcnBridge;
using Torverex.ArtNet;
using Torverex.Devices.Dmx;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.DistributedData.NetCore.Mqtt.Command;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.StreamingAcn;
using Xunit;

namespace Torverex.Tests.Controller
{
    /// <summary>
    /// The controller tests share the UDP ports 6454 and 5568, so they run one after another.
    /// </summary>
    [CollectionDefinition("Controller", DisableParallelization = true)]
    public sealed class ControllerCollection
    {
    }

    /// <summary>
    /// The services of the controller program (006) as its host joins them: the attributed classes
    /// of its assemblies, with settings that allow only the loopback address. The adapter list of
    /// 025 holds no loopback adapter, so the loopback port is attached the way the services attach
    /// the port of an accepted adapter.
    /// </summary>
    internal sealed class ControllerHost : IDisposable
    {
        public static readonly uint Loopback = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes());
        public static readonly uint LoopbackMask = BitConverter.ToUInt32(IPAddress.Parse("255.0.0.0").GetAddressBytes());

        private readonly List<IDisposable> _ports = new();

        public ControllerHost(IDictionary<string, string?>? settings = null, Action<IServiceCollection>? configure = null)
        {
            var allSettings = new Dictionary<string, string?>
            {
                ["ArtNet:IsEnabled"] = "true",
                ["ArtNet:SendDmxSync"] = "true",
                ["ArtNet:IpAllowList:0"] = "127.0.0.1",
                ["StreamingAcn:IsEnabled"] = "true",
                ["StreamingAcn:IpAllowList:0"] = "127.0.0.1",
                ["StreamingAcn:SyncUniverse"] = "100",
            };
            foreach (var (key, value) in settings ?? new Dictionary<string, string?>())
            {
                allSettings[key] = value;
            }

            var configuration = new ConfigurationBuilder().AddInMemoryCollection(allSettings).Build();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConfiguration>(configuration);
            ServiceConfigurator.CollectAndAddAll(configuration, services, new[]
            {
                typeof(ArtNetService).Assembly, typeof(StreamingAcnService).Assembly, typeof(DmxFunctionRepository).Assembly,
                typeof(InstanceRepositoryPool).Assembly, typeof(DataHub).Assembly, typeof(ServiceConfigurator).Assembly
            });
            services.AddSingleton<IMqttAccessor>(Mqtt);
            configure?.Invoke(services);
            Provider = services.BuildServiceProvider();
        }

        public ServiceProvider Provider { get; }

        public RecordingMqttAccessor Mqtt { get; } = new();

        public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

        /// <summary>
        /// Starts the Art-Net service and gives it a port on 127.0.0.1/8, as its network scan does
        /// for an accepted adapter address.
        /// </summary>
        public ArtNetPort StartArtNet()
        {
            var service = Get<ArtNetService>();
            var universes = Get<ArtNetUniverseImplementationRepository>();
            var port = new ArtNetPort(Get<ILoggerFactory>().CreateLogger("ArtNet"), Get<IInstanceInformationProvider>(), Get<IOptionsMonitor<ArtNetOptions>>(),
                Get<ArtNetDiscoveringDeviceRepository>(), universes, new ArtNetAdapterInfo("lo", PhysicalAddress.None),
                new SockAddrIn(new InAddr(Loopback), 0), new SockAddrIn(new InAddr(LoopbackMask), 0));
            var ports = (Dictionary<uint, ArtNetPort>)typeof(ArtNetService).GetField("_ports", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(service)!;
            lock (ports)
            {
                ports[Loopback] = port;
            }
            universes.AddPort(port);
            ArtNetUniverseImplementation.DefaultPort = port;
            universes.ResolveIpAndPortForAllUniverses();
            _ports.Add(port);
            return port;
        }

        /// <summary>
        /// Starts the Streaming ACN service and gives it a port on 127.0.0.1/8.
        /// </summary>
        public StreamingAcnUdpPortAdapter StartStreamingAcn()
        {
            var service = Get<StreamingAcnService>();
            var universes = Get<StreamingAcnUniverseImplementationRepository>();
            var port = new StreamingAcnUdpPortAdapter(Get<ILoggerFactory>().CreateLogger("StreamingAcn"), Get<IInstanceInformationProvider>(), universes,
                new DeviceInfo("lo", PhysicalAddress.None), new SockAddrIn(new InAddr(Loopback), 0), new SockAddrIn(new InAddr(LoopbackMask), 0));
            var ports = (Dictionary<uint, StreamingAcnUdpPortAdapter>)typeof(StreamingAcnService).GetField("_ports", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(service)!;
            lock (ports)
            {
                ports[Loopback] = port;
            }
            universes.AddPort(port);
            universes.DefaultPort = port;
            _ports.Add(port);
            return port;
        }

        public void Dispose()
        {
            ArtNetUniverseImplementation.DefaultPort = null;
            Provider.Dispose();
            foreach (var port in _ports)
            {
                port.Dispose();
            }
        }
    }

    /// <summary>
    /// Records what is published; nothing is sent anywhere.
    /// </summary>
    internal sealed class RecordingMqttAccessor : IMqttAccessor
    {
        public ConcurrentQueue<(string Topic, string Payload, LicensableFeatures? Feature)> Published { get; } = new();

        public bool IsAvailable => true;
        public bool PublishServiceStatus => false;
        public string InstanceInformationTopic => "instances/test";
        public string VersionPrefixTopic => "v1";

#pragma warning disable CS0067
        public event EventHandler<MqttMessageReceivedEventArgs>? ApplicationMessageReceived;
        public event EventHandler<MqttCommandReceivedArgs>? MqttCommandReceived;
#pragma warning restore CS0067

        public Task PublishAsync(MqttApplicationMessage applicationMessage, LicensableFeatures? requiredFeature = null)
        {
            Published.Enqueue((applicationMessage.Topic, applicationMessage.ConvertPayloadToString(), requiredFeature));
            return Task.CompletedTask;
        }

        public Task SubscribeAsync(params MqttTopicFilter[] topicFilters) => Task.CompletedTask;
        public Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters) => Task.CompletedTask;
        public Task UnsubscribeAsync(params string[] topics) => Task.CompletedTask;
        public Task UnsubscribeAsync(IEnumerable<string> topics) => Task.CompletedTask;
    }

    internal sealed record CapturedPacket(IPAddress Source, IPAddress Destination, ushort DestinationPort, byte[] Payload)
    {
        public ushort OpCode => (ushort)(Payload[8] | (Payload[9] << 8));
    }

    /// <summary>
    /// Captures the UDP datagrams that arrive on loopback for one port with a raw socket (the
    /// services hold the port itself), joining the given multicast groups on loopback.
    /// </summary>
    internal sealed class LoopbackCapture : IDisposable
    {
        private readonly Socket _socket = new(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Udp);
        private readonly BlockingCollection<CapturedPacket> _packets = new();
        private readonly ushort _port;
        private readonly Thread _thread;
        private volatile bool _stopped;

        public LoopbackCapture(ushort port, params IPAddress[] multicastGroups)
        {
            _port = port;
            _socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            foreach (var group in multicastGroups)
            {
                _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, IPAddress.Loopback));
            }
            _socket.ReceiveTimeout = 200;
            _thread = new Thread(Receive) { IsBackground = true, Name = "Loopback capture" };
            _thread.Start();
        }

        public CapturedPacket? WaitFor(Func<CapturedPacket, bool> predicate, int timeoutMilliseconds = 10000)
        {
            var end = Environment.TickCount64 + timeoutMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (_packets.TryTake(out var packet, TimeSpan.FromMilliseconds(Math.Max(1, end - Environment.TickCount64))) && predicate(packet))
                {
                    return packet;
                }
            }
            return null;
        }

        public void Dispose()
        {
            _stopped = true;
            _thread.Join();
            _socket.Dispose();
        }

        private void Receive()
        {
            var buffer = new byte[65536];
            while (!_stopped)
            {
                int length;
                try
                {
                    length = _socket.Receive(buffer);
                }
                catch (SocketException)
                {
                    continue;
                }
                var headerLength = (buffer[0] & 0x0f) * 4;
                if (length < headerLength + 8 || buffer[12] != 127)
                {
                    continue;
                }
                var destinationPort = (ushort)((buffer[headerLength + 2] << 8) | buffer[headerLength + 3]);
                if (destinationPort != _port)
                {
                    continue;
                }
                _packets.Add(new CapturedPacket(new IPAddress(buffer.AsSpan(12, 4)), new IPAddress(buffer.AsSpan(16, 4)), destinationPort,
                    buffer.AsSpan(headerLength + 8, length - headerLength - 8).ToArray()));
            }
        }
    }

    /// <summary>
    /// A stand-in Art-Net node: sends from its own loopback address to the controller's port.
    /// </summary>
    internal sealed class StandInNode : IDisposable
    {
        private readonly UdpClient _client;

        public StandInNode(string address)
        {
            Address = IPAddress.Parse(address);
            _client = new UdpClient(new IPEndPoint(Address, 0));
        }

        public IPAddress Address { get; }

        public uint UnicastIp => BitConverter.ToUInt32(Address.GetAddressBytes());

        public void Send(byte[] packet) => _client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 6454));

        public void Dispose() => _client.Dispose();
    }

    /// <summary>
    /// Builds Art-Net packets byte by byte, as a node would send them.
    /// </summary>
    internal static class ArtNetPackets
    {
        public static byte[] Header(ushort opCode, int length)
        {
            var packet = new byte[length];
            "Art-Net\0"u8.CopyTo(packet);
            packet[8] = (byte)opCode;
            packet[9] = (byte)(opCode >> 8);
            return packet;
        }

        public static byte[] Poll()
        {
            var packet = Header(0x2000, 14);
            packet[11] = 14;
            return packet;
        }

        /// <summary>
        /// A node with one output port on the given 15-bit port-address.
        /// </summary>
        public static byte[] PollReply(IPAddress ip, string shortName, string longName, int outputPortAddress, byte style = 0)
        {
            var packet = Header(0x2100, 239);
            ip.GetAddressBytes().CopyTo(packet, 10);
            packet[14] = 0x36;
            packet[15] = 0x19;
            packet[16] = 1; // firmware 1.2
            packet[17] = 2;
            packet[18] = (byte)(outputPortAddress >> 8);
            packet[19] = (byte)((outputPortAddress >> 4) & 0x0f);
            packet[20] = 0x12; // OEM 0x1234
            packet[21] = 0x34;
            System.Text.Encoding.ASCII.GetBytes(shortName).CopyTo(packet, 26);
            System.Text.Encoding.ASCII.GetBytes(longName).CopyTo(packet, 44);
            packet[173] = 1; // one port
            packet[174] = 0x80; // can output DMX from Art-Net
            packet[190] = (byte)(outputPortAddress & 0x0f);
            packet[200] = style;
            packet[211] = 1; // bind index
            return packet;
        }

        public static byte[] Dmx(int portAddress, byte sequence, byte[] data)
        {
            var packet = Header(0x5000, 18 + data.Length);
            packet[11] = 14;
            packet[12] = sequence;
            packet[14] = (byte)portAddress;
            packet[15] = (byte)(portAddress >> 8);
            packet[16] = (byte)(data.Length >> 8);
            packet[17] = (byte)data.Length;
            data.CopyTo(packet, 18);
            return packet;
        }
    }
}
