/*
 * Defines the enum property type, named "RGBAChannel", that holds an RgbaChannel value.
 */
namespace Torverex.Content.Model.ColorIntensityMapping
{
    internal static class RgbaChannelProperty
    {
        #region Fields

        public static readonly EnumPropertyType<RgbaChannel> Type =
            new EnumPropertyType<RgbaChannel>("RGBAChannel");

        #endregion
    }
}
