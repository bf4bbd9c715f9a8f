/*
 * Lists the colour control types of a DALI ballast, each with a display text in its Description
 * attribute; the values follow declaration order, from Intensity at 0 to CIE at 9.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    /// <summary>
    /// The Dt8 entries are DT8 colour modes; the Channel entries control single colour channels
    /// directly.
    /// </summary>
    public enum DaliBallastColorType
    {
        /// <summary>
        /// Intensity is 0, so it is also the default value of an unset field of this type.
        /// </summary>
        [System.ComponentModel.Description("Intensity")]
        Intensity,

        [System.ComponentModel.Description("Color Temperature (DT8)")]
        Dt8ColorTemperature,

        [System.ComponentModel.Description("Color RGB (DT8)")]
        Dt8ColorRgb,

        [System.ComponentModel.Description("Color RGBW (DT8)")]
        Dt8ColorRgbw,

        [System.ComponentModel.Description("Channel Warm")]
        ChannelTemperatureWarm,

        [System.ComponentModel.Description("Channel Cold")]
        ChannelTemperatureCold,

        [System.ComponentModel.Description("Channel Red")]
        ChannelColorRed,

        [System.ComponentModel.Description("Channel Green")]
        ChannelColorGreen,

        [System.ComponentModel.Description("Channel Blue")]
        ChannelColorBlue,

        /// <summary>
        /// CIE is a DT8 mode but sits last, at 9; moving it up beside the other Dt8 entries would
        /// renumber all the Channel entries.
        /// </summary>
        [System.ComponentModel.Description("Color CIE xy (DT8)")]
        CIE,
    }
}
