using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Test-only ENet v2 message with layer values no real message class uses.
    /// </summary>
    public sealed class ENetTestProbeMessage : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = (MessageLayer1ENet)0x7EF0;
        public MessageLayer2DeviceInfo MessageLayer2 = (MessageLayer2DeviceInfo)0x7EF1;
        public uint Counter;
        public string Text;
        public IpAddress Address;
        public byte[] Payload;
    }

    // its random net 127.150-199 (/16, UDP 31772) may be the one ENetRdmPortTests picks from 127.150-249
    [Collection("IoC")]
    public class ENetPortTests
    {
        /// <summary>
        /// Second byte of this run's loopback subnet, drawn per test process so that runs on the
        /// same machine do not take each other's datagrams.
        /// </summary>
        private static readonly int Net = Random.Shared.Next(150, 200);

        static ENetPortTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler");
        }

        [Fact]
        public void MessageSentByOnePortIsDecodedByAnother()
        {
            if (!OperatingSystem.IsLinux())
                return;

            // Two loopback addresses in each other's subnet; the masks differ so that the
            // broadcast sockets of the two ports do not share an address.
            var sender = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{Net}.0.1"), IPAddress.Parse("255.255.0.0"));
            var receiver = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{Net}.1.1"), IPAddress.Parse("255.255.254.0"));
            ENet2MessageReceivedEventArgs received = null;
            using var arrived = new ManualResetEventSlim();
            receiver.ENet2MessageReceived += (s, e) =>
            {
                if (e.Message is ENetTestProbeMessage)
                {
                    received = e;
                    arrived.Set();
                }
            };

            try
            {
                receiver.Enable();
                sender.Enable();
                Assert.True(receiver.Enabled && sender.Enabled, "ports did not open their sockets");

                var message = new ENetTestProbeMessage
                {
                    Counter = 4711,
                    Text = "probe",
                    Address = new IpAddress(IPAddress.Parse("10.1.2.3")),
                    Payload = new byte[] { 9, 8, 7 }
                };
                sender.SendMessage(message, new IPEndPoint(receiver.IpAddress, 31772), 42);

                Assert.True(arrived.Wait(5000), "message not received");
                var decoded = (ENetTestProbeMessage)received.Message;
                Assert.Equal(4711u, decoded.Counter);
                Assert.Equal("probe", decoded.Text);
                Assert.Equal(IPAddress.Parse("10.1.2.3"), decoded.Address.ManagedAddress);
                Assert.Equal(new byte[] { 9, 8, 7 }, decoded.Payload);
                Assert.Equal(42u, decoded.SessionNo);
                Assert.Equal((ushort)31772, decoded.ListeningPort);
                Assert.Equal(sender.IpAddress, received.Sender);
            }
            finally
            {
                sender.Disable();
                receiver.Disable();
            }

            Assert.False(receiver.Enabled);
        }

        [Fact]
        public void ENet1DatagramOfExactSizeIsRaisedAsBroadcastMessage()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{Net}.2.1"), IPAddress.Parse("255.255.255.0"));
            ENet1Message received = null;
            using var arrived = new ManualResetEventSlim();
            port.ENet1BroadcastMessageReceived += (s, e) =>
            {
                received = e.Message as ENet1Message;
                arrived.Set();
            };

            try
            {
                port.Enable();
                byte[] datagram = new ENet1Message { device_type = 8, mac = new byte[] { 2, 0, 0, 0, 0, 7 }, FileName = "show.ecue", Extra = "butler" }.ToByteArray();
                using var controller = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Parse($"127.{Net}.2.7"), 0));
                var target = new IPEndPoint(port.IpAddress, 31772);

                // A frame one byte short is no ENet v1 datagram and is dropped.
                byte[] shortFrame = new ENet1Message { FileName = "short" }.ToByteArray();
                controller.Send(shortFrame, shortFrame.Length - 1, target);
                controller.Send(datagram, datagram.Length, target);

                Assert.True(arrived.Wait(5000), "ENet v1 datagram not raised");
                Assert.Equal("show.ecue", received.FileName);
                Assert.Equal("butler", received.Extra);
                Assert.Equal(8u, received.device_type);
                Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 7 }, received.mac);
            }
            finally
            {
                port.Disable();
            }
        }
    }
}
