using System;
using Torverex.Contracts.Dmx;
using Torverex.OldRenderEngine.Dmx;
using Xunit;

namespace Torverex.Tests.Render
{
    public class DmxMergeTests
    {
        [Fact]
        public void ChannelMergeIgnoresCopiesOrKeepsTheHighestValue()
        {
            var channels = new DmxMergeableChannel[4];
            channels[0].SetChannel(10, DmxChannelMergeType.Ignore);
            channels[1].SetChannel(10, DmxChannelMergeType.Copy);
            channels[2].SetChannel(80, DmxChannelMergeType.Htp);
            channels[3].SetChannel(150, DmxChannelMergeType.Htp);
            var source = new DmxMergeableUniverseChannelData(Guid.NewGuid(), channels, 7);

            byte[] universe = { 100, 100, 100, 100, 100 };
            byte startByte = 0;
            source.MergeToDestination(ref universe, ref startByte);

            Assert.Equal(new byte[] { 100, 10, 100, 150, 100 }, universe);
            Assert.Equal(7, startByte);
        }

        [Fact]
        public void RawMergeCopiesOnlyTheOverlappingLength()
        {
            var source = new DmxUniverseChannelData(Guid.NewGuid(), new byte[] { 1, 2, 3 });
            byte[] universe = { 9, 9 };
            byte startByte = 5;
            source.MergeToDestination(ref universe, ref startByte);

            Assert.Equal(new byte[] { 1, 2 }, universe);
            Assert.Equal(0, startByte);
        }
    }
}
