using System.Net;
using Torverex.Devices.Dmx;
using Torverex.Fundamentals.Timing;
using Torverex.StreamingAcn;
using Xunit;

namespace Torverex.Tests.Controller
{
    [Collection("Controller")]
    public class StreamingAcnTests
    {
        private static readonly byte[] AcnPacketIdentifier = "ASC-E1.17\0\0\0"u8.ToArray();

        private static int Be16(byte[] packet, int offset) => (packet[offset] << 8) | packet[offset + 1];

        private static uint Be32(byte[] packet, int offset) => (uint)((packet[offset] << 24) | (packet[offset + 1] << 16) | (packet[offset + 2] << 8) | packet[offset + 3]);

        /// <summary>
        /// A universe leaves as E1.31 data packets to its address, followed by a synchronization
        /// packet of the sync universe; the discovery message lists the universe.
        /// </summary>
        [Fact]
        public unsafe void UniverseLeavesAsE131DataWithDiscoveryAndSync()
        {
            using var host = new ControllerHost(new Dictionary<string, string?> { ["StreamingAcn:SourceName"] = "Controller test" });
            using var capture = new LoopbackCapture(5568, IPAddress.Parse("239.255.250.214"));
            var universe = host.Get<StreamingAcnUniverseImplementationRepository>().CreateObject("StreamingAcnUniverse", "s1");
            universe.GetProperty<int>("UniverseId").Value = 7;
            universe.GetProperty<int>("DataLength").Value = 512;
            universe.GetProperty<uint>("UnicastIp").Value = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes());
            universe.Commit();
            host.Get<StreamingAcnUniverseImplementationRepository>().ReloadUniverseMapping(new List<string> { "s1" });
            // The port sends the discovery message as soon as it is open.
            host.StartStreamingAcn();

            var discovery = capture.WaitFor(p => p.Destination.Equals(IPAddress.Parse("239.255.250.214")));
            Assert.NotNull(discovery);
            Assert.Equal(122, discovery.Payload.Length);
            Assert.Equal(AcnPacketIdentifier, discovery.Payload[4..16]);
            Assert.Equal(8u, Be32(discovery.Payload, 18)); // VECTOR_ROOT_E131_EXTENDED
            Assert.Equal(2u, Be32(discovery.Payload, 40)); // VECTOR_E131_EXTENDED_DISCOVERY
            Assert.Equal(1u, Be32(discovery.Payload, 114)); // VECTOR_UNIVERSE_DISCOVERY_UNIVERSE_LIST
            Assert.Equal(7, Be16(discovery.Payload, 120));

            var device = Assert.Single(host.Get<DmxFunctionRepository>().Objects);
            var data = Enumerable.Range(0, 512).Select(i => (byte)(255 - i)).ToArray();
            fixed (byte* pointer = data)
            {
                Assert.True(device.ScheduleNextFrame(pointer, new[] { 0 }, new byte[] { 0 }, HighResolutionCounter.Microseconds, 1));
            }

            var packet = capture.WaitFor(p => p.Payload.Length == 638);
            Assert.NotNull(packet);
            Assert.Equal(IPAddress.Loopback, packet.Destination);
            Assert.Equal(0x0010, Be16(packet.Payload, 0));
            Assert.Equal(AcnPacketIdentifier, packet.Payload[4..16]);
            Assert.Equal(0x7000 | (638 - 16), Be16(packet.Payload, 16));
            Assert.Equal(4u, Be32(packet.Payload, 18)); // VECTOR_ROOT_E131_DATA
            Assert.Equal(2u, Be32(packet.Payload, 40)); // VECTOR_E131_DATA_PACKET
            Assert.Equal("Controller test", System.Text.Encoding.UTF8.GetString(packet.Payload, 44, 15));
            Assert.Equal(100, packet.Payload[108]); // priority
            Assert.Equal(100, Be16(packet.Payload, 109)); // sync address
            Assert.Equal(7, Be16(packet.Payload, 113)); // universe
            Assert.Equal(0x02, packet.Payload[117]);
            Assert.Equal(0xa1, packet.Payload[118]);
            Assert.Equal(513, Be16(packet.Payload, 123));
            Assert.Equal(0, packet.Payload[125]); // start code
            Assert.Equal(data, packet.Payload[126..]);

            var sync = capture.WaitFor(p => p.Payload.Length == 49);
            Assert.NotNull(sync);
            Assert.Equal(8u, Be32(sync.Payload, 18));
            Assert.Equal(1u, Be32(sync.Payload, 40)); // VECTOR_E131_EXTENDED_SYNCHRONIZATION
            Assert.Equal(100, Be16(sync.Payload, 45));
        }
    }
}
