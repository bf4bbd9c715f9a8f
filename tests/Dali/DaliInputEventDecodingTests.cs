using Torverex.Dali;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// How 017 decodes the event values of DALI-2 input instances (push button, occupancy sensor)
    /// and converts colour temperatures for DT8 commands.
    /// </summary>
    public class DaliInputEventDecodingTests
    {
        [Theory]
        [InlineData((ushort)0b0010, "short")]
        [InlineData((ushort)0b0101, "double")]
        [InlineData((ushort)0b1001, "longStart")]
        [InlineData((ushort)0b1100, "longStop")]
        [InlineData((ushort)0b1111, "stuck")]
        public void PushButtonEventValueIsDecodedToOneEvent(ushort eventValue, string expected)
        {
            DaliGeneric.GetInputPushButtonEventValues(eventValue, out _, out _, out bool isShort, out bool isDouble,
                out bool isLongStart, out bool isLongRepeat, out bool isLongStop, out bool isFree, out bool isStuck);

            Assert.Equal(expected == "short", isShort);
            Assert.Equal(expected == "double", isDouble);
            Assert.Equal(expected == "longStart", isLongStart);
            Assert.Equal(expected == "longStop", isLongStop);
            Assert.Equal(expected == "stuck", isStuck);
            Assert.False(isLongRepeat);
            Assert.False(isFree);
        }

        [Fact]
        public void OccupancyEventValueGivesMovementStateAndSensorKind()
        {
            // Movement, state bits 01 (occupied), bit 3 set (movement sensor).
            DaliGeneric.GetInputOccupancyEventValues(0b1011, out bool isMovement, out bool isVacant, out bool isStillVacant,
                out bool isOccupied, out bool isStillOccupied, out bool isPresenceSensor, out bool isMovementSensor);

            Assert.True(isMovement);
            Assert.True(isOccupied);
            Assert.False(isVacant || isStillVacant || isStillOccupied);
            Assert.True(isMovementSensor);
            Assert.False(isPresenceSensor);
        }

        [Fact]
        public void WhiteOnlyRgbwValueLeavesTheColourChannelsDark()
        {
            Assert.Equal(0x80000000u, DaliGeneric.RgbwToUInt(0x80, false));
            Assert.Equal(0x80808080u, DaliGeneric.RgbwToUInt(0x80));
        }

        [Theory]
        [InlineData(4000u, 250u)]
        [InlineData(1000u, 500u)]
        [InlineData(50000u, 50u)]
        public void ColourTemperatureIsConvertedToMirekWithinDt8Range(uint kelvin, uint mirek)
        {
            Assert.Equal(mirek, DaliGeneric.KelvinToMirek(kelvin));
        }
    }
}
