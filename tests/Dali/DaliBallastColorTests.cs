using Torverex.Dali.Model;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// <see cref="DaliBallastColor"/>: colour values of a DALI ballast set from HSL.
    /// </summary>
    public class DaliBallastColorTests
    {
        [Theory]
        [InlineData(0.0, 1.0, 0.8)]
        [InlineData(0.5, 0.4, 0.3)]
        [InlineData(0.75, 0.0, 0.6)]
        public void LightnessOfAnHslColourIsItsLuminance(double hue, double saturation, double lightness)
        {
            var color = new DaliBallastColor();

            color.SetHsl(hue, saturation, lightness);

            Assert.Equal(lightness, color.Lightness, 6);
            Assert.Equal(lightness, color.Intensity, 6);
        }

        [Fact]
        public void FullySaturatedRedHasOnlyTheRedChannel()
        {
            var color = new DaliBallastColor();

            color.SetHsl(0.0, 1.0, 1.0);

            Assert.Equal(1.0, color.Red, 6);
            Assert.Equal(0.0, color.Green, 6);
            Assert.Equal(0.0, color.Blue, 6);
        }
    }
}
