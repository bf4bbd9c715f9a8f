using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Torverex.ArtNet;
using Torverex.Devices.Dmx;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;
using Xunit;

namespace Torverex.Tests.Controller
{
    [Collection("Controller")]
    public class ArtNetTests
    {
        private static ArtNetUniverseImplementation CreateUniverse(ControllerHost host, string identifier, int universeId, bool isInput = false, int dataLength = 512)
        {
            var universe = host.Get<ArtNetUniverseImplementationRepository>().CreateObject("ArtNetUniverse", identifier);
            universe.GetProperty<int>("UniverseId").Value = universeId;
            universe.GetProperty<int>("DataLength").Value = dataLength;
            universe.GetProperty<bool>("IsInput").Value = isInput;
            universe.Commit();
            return universe;
        }

        /// <summary>
        /// The frame a DMX processor schedules on the universe (through the DMX function repository
        /// that drives the output) leaves as ArtDmx to the subnet broadcast, then ArtSync.
        /// </summary>
        [Fact]
        public unsafe void UniverseFramesLeaveAsArtDmxFollowedByArtSync()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            host.StartArtNet();
            CreateUniverse(host, "u1", 0x0123);
            var device = Assert.Single(host.Get<DmxFunctionRepository>().Objects);

            var data = Enumerable.Range(0, 512).Select(i => (byte)(i * 7)).ToArray();
            for (var frame = 1u; frame <= 2; frame++)
            {
                data[0] = (byte)frame;
                fixed (byte* pointer = data)
                {
                    Assert.True(device.ScheduleNextFrame(pointer, new[] { 0 }, new byte[] { 0 }, HighResolutionCounter.Microseconds, frame));
                }

                var dmx = capture.WaitFor(p => p.OpCode == 0x5000);
                Assert.NotNull(dmx);
                Assert.Equal(IPAddress.Parse("127.255.255.255"), dmx.Destination);
                Assert.Equal(14, dmx.Payload[11]);
                Assert.Equal((byte)frame, dmx.Payload[12]); // sequence
                Assert.Equal(0x23, dmx.Payload[14]); // sub-net 2, universe 3
                Assert.Equal(0x01, dmx.Payload[15]); // net 1
                Assert.Equal(512, (dmx.Payload[16] << 8) | dmx.Payload[17]);
                Assert.Equal(data, dmx.Payload[18..]);

                var sync = capture.WaitFor(p => p.OpCode == 0x5200);
                Assert.NotNull(sync);
                Assert.Equal(14, sync.Payload.Length);
            }
        }

        /// <summary>
        /// A unicast address of the universe is the destination; the length follows DataLength,
        /// made even.
        /// </summary>
        [Fact]
        public unsafe void UnicastUniverseSendsItsDataLengthToItsAddress()
        {
            using var host = new ControllerHost(new Dictionary<string, string?> { ["ArtNet:SendDmxSync"] = "false" });
            using var capture = new LoopbackCapture(6454);
            host.StartArtNet();
            var universe = CreateUniverse(host, "u2", 7, dataLength: 5);
            universe.GetProperty<uint>("UnicastIp").Value = BitConverter.ToUInt32(IPAddress.Parse("127.0.0.3").GetAddressBytes());
            universe.Commit();

            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            fixed (byte* pointer = data)
            {
                Assert.True(universe.ScheduleNextFrame(pointer, new[] { 0 }, new byte[] { 0 }, HighResolutionCounter.Microseconds, 1));
            }

            var dmx = capture.WaitFor(p => p.OpCode == 0x5000);
            Assert.NotNull(dmx);
            Assert.Equal(IPAddress.Parse("127.0.0.3"), dmx.Destination);
            Assert.Equal(6, dmx.Payload[17]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0 }, dmx.Payload[18..]);
            Assert.Null(capture.WaitFor(p => p.OpCode == 0x5200, 300));
        }

        /// <summary>
        /// A universe without unicast address that exactly one discovered node outputs is sent to
        /// that node.
        /// </summary>
        [Fact]
        public unsafe void UniverseOfOneDiscoveredNodeIsSentToTheNode()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            host.StartArtNet();
            using var node = new StandInNode("127.0.0.2");
            var universe = CreateUniverse(host, "u3", 0x0105, dataLength: 2);

            Assert.NotNull(SendUntil(node, ArtNetPackets.PollReply(node.Address, "Node", "Stand-in node", 0x0105), () => universe.ResolvedOutputIp == node.UnicastIp ? universe : null));

            var data = new byte[] { 200, 100 };
            fixed (byte* pointer = data)
            {
                Assert.True(universe.ScheduleNextFrame(pointer, new[] { 0 }, new byte[] { 0 }, HighResolutionCounter.Microseconds, 1));
            }
            var dmx = capture.WaitFor(p => p.OpCode == 0x5000);
            Assert.NotNull(dmx);
            Assert.Equal(node.Address, dmx.Destination);
        }

        /// <summary>
        /// The service polls every 2.75 s on its ports.
        /// </summary>
        [Fact]
        public void ServicePollsEvery2750Milliseconds()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            host.StartArtNet();

            var first = capture.WaitFor(p => p.OpCode == 0x2000, 4000);
            Assert.NotNull(first);
            var firstTime = Environment.TickCount64;
            Assert.Equal(IPAddress.Parse("127.255.255.255"), first.Destination);
            Assert.Equal(14, first.Payload[11]);
            Assert.NotNull(capture.WaitFor(p => p.OpCode == 0x2000, 4000));
            var interval = Environment.TickCount64 - firstTime;
            // The first poll is the port's own at start-up, the next ones come from the timer.
            Assert.NotNull(capture.WaitFor(p => p.OpCode == 0x2000, 4000));
            var secondInterval = Environment.TickCount64 - firstTime - interval;
            // Measured when the test thread sees the packets: a loaded two-core machine delays either side.
            Assert.InRange(secondInterval, 2000, 3500);
        }

        /// <summary>
        /// A node's poll reply makes a device, published to MQTT under the licensed feature
        /// RuntimeCore; without replies the device expires after 21 polls.
        /// </summary>
        [Fact]
        public void PollReplyMakesDeviceThatExpiresAfterItsLifetime()
        {
            using var host = new ControllerHost();
            host.StartArtNet();
            using var node = new StandInNode("127.0.0.2");
            var devices = host.Get<ArtNetDiscoveringDeviceRepository>();

            var device = SendUntil(node, ArtNetPackets.PollReply(node.Address, "Node", "Stand-in node", 0x0105), () => devices.Objects.FirstOrDefault());
            Assert.NotNull(device);
            Assert.Equal(node.UnicastIp, device.UnicastIp);
            WaitUntil(() => device.LongName == "Stand-in node" ? device : null);
            Assert.Equal("Node", device.ShortName);
            Assert.Equal(0x0102, device.FirmwareVersion);
            Assert.Equal(0x1234, device.OemCode);
            Assert.Equal(new ushort[] { 0x0105 }, device.OutputPortUniverses);
            Assert.Contains(host.Mqtt.Published, m => m.Topic == $"art_net_devices/{node.UnicastIp}/ip" && m.Payload == "127.0.0.2" && m.Feature == LicensableFeatures.RuntimeCore);
            Assert.All(host.Mqtt.Published.Where(m => m.Topic.StartsWith("art_net_devices/")), m => Assert.Equal(LicensableFeatures.RuntimeCore, m.Feature));

            // Each poll that the controller itself sends (heard from its own address) ages the device.
            using var self = new StandInNode("127.0.0.1");
            for (var i = 0; i < 22 && devices.Objects.Count > 0; i++)
            {
                self.Send(ArtNetPackets.Poll());
                Thread.Sleep(20);
            }
            Assert.Null(WaitUntil(() => devices.Objects.Count == 0 ? null : devices.Objects.First(), invert: true));
        }

        /// <summary>
        /// Poll replies of controllers make no device.
        /// </summary>
        [Fact]
        public void ControllerRepliesMakeNoDevice()
        {
            using var host = new ControllerHost();
            host.StartArtNet();
            using var node = new StandInNode("127.0.0.4");

            node.Send(ArtNetPackets.PollReply(node.Address, "Desk", "Lighting desk", 1, style: 1));
            Thread.Sleep(300);
            Assert.Empty(host.Get<ArtNetDiscoveringDeviceRepository>().Objects);
        }

        /// <summary>
        /// ArtDmx received for an input universe reaches the DMX input; other universes are ignored.
        /// </summary>
        [Fact]
        public void ReceivedArtDmxUpdatesTheInputUniverse()
        {
            var receiver = new RecordingDmxInReceiver();
            using var host = new ControllerHost(configure: services => services.AddSingleton<IDmxInReceiver>(receiver));
            host.StartArtNet();
            CreateUniverse(host, "in", 0x0021, isInput: true);
            using var node = new StandInNode("127.0.0.2");

            node.Send(ArtNetPackets.Dmx(0x0022, 1, new byte[] { 9, 9 }));
            node.Send(ArtNetPackets.Dmx(0x0021, 1, new byte[] { 10, 20, 30, 40 }));

            Assert.True(receiver.Frames.TryTake(out var frame, 3000));
            Assert.Equal(0x0021, frame.Universe);
            Assert.Equal(new byte[] { 10, 20, 30, 40 }, frame.Data);
            Assert.False(receiver.Frames.TryTake(out _, 200));
        }

        /// <summary>
        /// The remote calls of a device (as the public API invokes them) send ArtIpProg, ArtAddress
        /// and ArtDmx to the node.
        /// </summary>
        [Fact]
        public void DeviceRemoteCallsSendTheirPacketsToTheNode()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            host.StartArtNet();
            using var node = new StandInNode("127.0.0.2");
            var device = SendUntil(node, ArtNetPackets.PollReply(node.Address, "Node", "Stand-in node", 0x0105), () => host.Get<ArtNetDiscoveringDeviceRepository>().Objects.FirstOrDefault());
            Assert.NotNull(device);
            bool ToNode(CapturedPacket p) => p.Destination.Equals(node.Address);

            var newIp = BitConverter.ToUInt32(IPAddress.Parse("127.0.0.9").GetAddressBytes());
            var mask = BitConverter.ToUInt32(IPAddress.Parse("255.0.0.0").GetAddressBytes());
            device.InvokeEverywhere("SendIpProgMessage", (byte)0x86, newIp, mask);
            var ipProg = capture.WaitFor(p => ToNode(p) && p.OpCode == 0xf800);
            Assert.NotNull(ipProg);
            Assert.Equal(0x86, ipProg.Payload[14]);
            Assert.Equal(new byte[] { 127, 0, 0, 9 }, ipProg.Payload[16..20]);
            Assert.Equal(new byte[] { 255, 0, 0, 0 }, ipProg.Payload[20..24]);

            device.InvokeEverywhere("SendAddressMessage", (byte)1, (byte)0x81, (byte)0x7f, "New", null!, 0x7f7f7f7fu, 0x7f7f7f83u, (byte)0x02);
            var address = capture.WaitFor(p => ToNode(p) && p.OpCode == 0x6000);
            Assert.NotNull(address);
            Assert.Equal(107, address.Payload.Length);
            Assert.Equal(0x81, address.Payload[12]);
            Assert.Equal((byte)'N', address.Payload[14]);
            Assert.Equal(0x83, address.Payload[100]); // SwOut of port 1
            Assert.Equal(0x02, address.Payload[106]);

            device.InvokeEverywhere("SendCustomDmx", (ushort)0x0105, (byte)0, new byte[] { 1, 2, 3, 4 });
            var dmx = capture.WaitFor(p => ToNode(p) && p.OpCode == 0x5000);
            Assert.NotNull(dmx);
            Assert.Equal(0x05, dmx.Payload[14]);
            Assert.Equal(0x01, dmx.Payload[15]);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, dmx.Payload[18..]);
        }

        /// <summary>
        /// Sends the packet every quarter second until the probe answers (10 s at most), as a node
        /// repeats its replies: on a loaded two-core machine one datagram can be handled too late.
        /// </summary>
        private static T? SendUntil<T>(StandInNode node, byte[] packet, Func<T?> probe) where T : class
        {
            var end = Environment.TickCount64 + 10000;
            T? value;
            do
            {
                node.Send(packet);
                value = WaitUntil(probe, timeoutMilliseconds: 250);
            }
            while (value == null && Environment.TickCount64 < end);
            return value;
        }

        private static T? WaitUntil<T>(Func<T?> probe, bool invert = false, int timeoutMilliseconds = 10000) where T : class
        {
            var end = Environment.TickCount64 + timeoutMilliseconds;
            while (true)
            {
                var value = probe();
                if ((value != null) != invert || Environment.TickCount64 > end)
                {
                    return value;
                }
                Thread.Sleep(20);
            }
        }

        private sealed class RecordingDmxInReceiver : IDmxInReceiver
        {
            public BlockingCollection<(int Universe, byte[] Data)> Frames { get; } = new();

            public unsafe void HandleReceivedFrame(int universe, long? timestamp, byte startByte, int receivedLength, byte* buffer)
            {
                Frames.Add((universe, new ReadOnlySpan<byte>(buffer, receivedLength).ToArray()));
            }
        }
    }
}
