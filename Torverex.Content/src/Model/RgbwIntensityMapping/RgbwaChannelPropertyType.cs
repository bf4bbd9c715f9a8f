/*
 * Holds the single enum property type for RgbwaChannel values, which the Channel descriptor of
 * RgbwaChannelEffect uses.
 */
namespace Torverex.Content.Model.RgbwIntensityMapping
{
    internal static class RgbwaChannelPropertyType
    {
        public static readonly EnumPropertyType<RgbwaChannel> Instance = new EnumPropertyType<RgbwaChannel>("Torverex.RgbwaChannelEffect");
    }
}
