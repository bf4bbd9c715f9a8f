using System.Net;
using System.Reflection;
using MessagePack;
using Torverex.ArtNet;
using Torverex.DistributedData;
using Torverex.Fundamentals.Timing;
using Xunit;

namespace Torverex.Tests.Controller
{
    /// <summary>
    /// The core's DMX processor (032 EDmxProcessor) hands its rendered frames to the controller through the pool: it invokes
    /// "SetUniverseMapping" and "SetDmxValues" on the ArtNetUniverses repository of every instance.
    /// </summary>
    [Collection("Controller")]
    public class ArtNetCoreFrameTests
    {
        private static readonly Guid SympholightUniverse = Guid.NewGuid();

        /// <summary>
        /// What the pool does when the hub delivers a repository method invoked elsewhere.
        /// </summary>
        internal static void InvokeFromPool(DistributedRepository repository, string methodName, params object?[] parameters)
        {
            typeof(DistributedRepository).GetMethod("InvokeRepositoryMethodFromPool", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(repository, new object[] { methodName, MessagePackSerializer.Typeless.Serialize(parameters) });
        }

        private static ArtNetUniverseImplementationRepository StartWithUniverse(ControllerHost host)
        {
            host.StartArtNet();
            var universes = host.Get<ArtNetUniverseImplementationRepository>();
            var universe = universes.CreateObject("universe", "u1");
            universe.GetProperty<int>("UniverseId").Value = 0x0012;
            universe.GetProperty<Guid>("SympholightUniverse").Value = SympholightUniverse;
            universe.Commit();
            return universes;
        }

        /// <summary>
        /// Each universe takes the data of its Sympholight universe; the mapping comes with the first frame and is null after it.
        /// </summary>
        [Fact]
        public void FramesOfTheCoreLeaveAsArtDmxAndArtSync()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            var universes = StartWithUniverse(host);
            var other = Enumerable.Repeat((byte)9, 512).ToArray();
            InvokeFromPool(universes, "SetUniverseMapping", new List<string> { "u1" });

            for (var frame = 1u; frame <= 2; frame++)
            {
                var data = Enumerable.Range(0, 512).Select(i => (byte)(i + frame)).ToArray();
                InvokeFromPool(universes, "SetDmxValues", frame == 1 ? new[] { Guid.NewGuid(), SympholightUniverse } : null,
                    new[] { other, data }, HighResolutionCounter.Microseconds, frame);

                var dmx = capture.WaitFor(p => p.OpCode == 0x5000);
                Assert.NotNull(dmx);
                Assert.Equal(IPAddress.Parse("127.255.255.255"), dmx.Destination);
                Assert.Equal(0x12, dmx.Payload[14]);
                Assert.Equal(data, dmx.Payload[18..]);
                Assert.NotNull(capture.WaitFor(p => p.OpCode == 0x5200));
            }
        }

        /// <summary>
        /// Only the universes that the core's credit manager lists output frames; before its first list, none.
        /// </summary>
        [Fact]
        public void UniverseWithoutCreditSendsNothing()
        {
            using var host = new ControllerHost();
            using var capture = new LoopbackCapture(6454);
            var universes = StartWithUniverse(host);
            var data = new[] { Enumerable.Repeat((byte)5, 512).ToArray() };

            InvokeFromPool(universes, "SetDmxValues", new[] { SympholightUniverse }, data, HighResolutionCounter.Microseconds, 1u);
            InvokeFromPool(universes, "SetUniverseMapping", new List<string> { "another" });
            InvokeFromPool(universes, "SetDmxValues", null, data, HighResolutionCounter.Microseconds, 2u);
            Assert.Null(capture.WaitFor(p => p.OpCode == 0x5000, 500));

            InvokeFromPool(universes, "SetUniverseMapping", new List<string> { "u1" });
            InvokeFromPool(universes, "SetDmxValues", null, data, HighResolutionCounter.Microseconds, 3u);
            Assert.NotNull(capture.WaitFor(p => p.OpCode == 0x5000));
        }
    }
}
