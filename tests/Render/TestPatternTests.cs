using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Engine.TestingTool;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Render
{
    public class TestPatternTests
    {
        [Fact]
        public void BlinkPatternRampsItsChannelsBetweenDimAndWhite()
        {
            var channels = new List<TestPatternChannelData> { new TestPatternChannelData(null), new TestPatternChannelData(null) };
            var dictionary = new Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> { { IntensityFaderFuncSpec.Class, channels } };
            var dim = new ProPhotoColor(24, 24, 24);

            BlinkPatternRenderer.Instance.PrepareFrame(0, dictionary);
            Assert.All(channels, c => Assert.Equal(dim, c.Color));

            // 0.75 cycles a second: at 3 s the ramp turns at full white.
            BlinkPatternRenderer.Instance.PrepareFrame(4000000, dictionary);
            Assert.All(channels, c => Assert.Equal(ProPhotoColors.White, c.Color));

            // Half way up the rise (t = 0.5 squared): a quarter of the way from dim to white.
            BlinkPatternRenderer.Instance.PrepareFrame(666667, dictionary);
            Assert.All(channels, c => Assert.Equal(ProPhotoColor.Interpolate(dim, ProPhotoColors.White, (float)System.Math.Pow(666667 / 1000000.0 * 0.75 % 1, 2)), c.Color));
        }
    }
}
