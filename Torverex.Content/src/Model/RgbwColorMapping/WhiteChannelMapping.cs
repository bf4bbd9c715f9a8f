/*
 * White channel mapping choices, from Average to DecolorizeConversion, valued 0 to 7 by order.
 */
namespace Torverex.Content.Model.RgbwColorMapping
{
    public enum WhiteChannelMapping
    {
        Average,

        Minimum,

        Maximum,

        Formula,

        Offset,

        Off,

        ColorConversion,

        DecolorizeConversion
    }
}
