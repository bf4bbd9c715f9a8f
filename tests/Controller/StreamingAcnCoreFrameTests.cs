using System.Net;
using Torverex.ArtNet;
using Torverex.Fundamentals.Timing;
using Torverex.StreamingAcn;
using Xunit;

namespace Torverex.Tests.Controller
{
    /// <summary>
    /// The core's DMX processor (032 EDmxProcessor) sends the frames of all its universes with "SetDmxValues" to the ArtNetUniverses
    /// repository; its Streaming ACN repository lists the credited universes with "ReloadUniverseMapping".
    /// </summary>
    [Collection("Controller")]
    public class StreamingAcnCoreFrameTests
    {
        private static readonly Guid SympholightUniverse = Guid.NewGuid();

        private static int Be16(byte[] packet, int offset) => (packet[offset] << 8) | packet[offset + 1];

        private static StreamingAcnUniverseImplementationRepository StartWithUniverse(ControllerHost host)
        {
            var universes = host.Get<StreamingAcnUniverseImplementationRepository>();
            var universe = universes.CreateObject("universe", "s1");
            universe.GetProperty<int>("UniverseId").Value = 7;
            universe.GetProperty<Guid>("SympholightUniverse").Value = SympholightUniverse;
            universe.GetProperty<uint>("UnicastIp").Value = ControllerHost.Loopback;
            universe.Commit();
            host.StartStreamingAcn();
            return universes;
        }

        /// <summary>
        /// A credited universe takes the data of its Sympholight universe from the core's frames and sends it as a data packet
        /// carrying the sync address, followed by the synchronization packet.
        /// </summary>
        [Fact]
        public void FramesOfTheCoreLeaveAsE131DataAndSync()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(5568);
            var universes = StartWithUniverse(host);
            ArtNetCoreFrameTests.InvokeFromPool(universes, "ReloadUniverseMapping", new List<string> { "s1" });
            var data = Enumerable.Range(0, 512).Select(i => (byte)(i + 3)).ToArray();

            ArtNetCoreFrameTests.InvokeFromPool(host.Get<ArtNetUniverseImplementationRepository>(), "SetDmxValues",
                new[] { Guid.NewGuid(), SympholightUniverse }, new[] { new byte[512], data }, HighResolutionCounter.Microseconds, 1u);

            var packet = capture.WaitFor(p => p.Payload.Length == 638);
            Assert.NotNull(packet);
            Assert.Equal(IPAddress.Loopback, packet.Destination);
            Assert.Equal(100, Be16(packet.Payload, 109)); // sync address
            Assert.Equal(7, Be16(packet.Payload, 113)); // universe
            Assert.Equal(data, packet.Payload[126..]);
            var sync = capture.WaitFor(p => p.Payload.Length == 49);
            Assert.NotNull(sync);
            Assert.Equal(100, Be16(sync.Payload, 45));
        }

        /// <summary>
        /// Before the core's first credit list, and for a universe it does not list, the frames are not sent.
        /// </summary>
        [Fact]
        public void UniverseWithoutCreditSendsNothing()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(5568);
            var universes = StartWithUniverse(host);
            var artNetUniverses = host.Get<ArtNetUniverseImplementationRepository>();
            var data = new[] { Enumerable.Repeat((byte)5, 512).ToArray() };

            ArtNetCoreFrameTests.InvokeFromPool(artNetUniverses, "SetDmxValues", new[] { SympholightUniverse }, data, HighResolutionCounter.Microseconds, 1u);
            ArtNetCoreFrameTests.InvokeFromPool(universes, "ReloadUniverseMapping", new List<string> { "another" });
            ArtNetCoreFrameTests.InvokeFromPool(artNetUniverses, "SetDmxValues", null, data, HighResolutionCounter.Microseconds, 2u);
            Assert.Null(capture.WaitFor(p => p.Payload.Length == 638, 500));

            ArtNetCoreFrameTests.InvokeFromPool(universes, "ReloadUniverseMapping", new List<string> { "s1" });
            ArtNetCoreFrameTests.InvokeFromPool(artNetUniverses, "SetDmxValues", null, data, HighResolutionCounter.Microseconds, 3u);
            Assert.NotNull(capture.WaitFor(p => p.Payload.Length == 638));
        }
    }
}
