namespace Torverex.Content.Model.RgbwIntensityMapping;

/// <summary>
/// Describes a property containing a <see cref="RgbwaChannel "/> enumeration value.
/// </summary>
internal static class RgbwaChannelProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly EnumPropertyType<RgbwaChannel> Type = new EnumPropertyType<RgbwaChannel>("RGBWAChannel");
}
