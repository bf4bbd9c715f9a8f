/*
 * DALI ballast colour modes from 0 to 8: 1 to 3 are DT8 colour modes, 4 and 5 are warm and cold
 * channels, and 6 to 8 are red, green and blue channels. Each member carries a Description
 * attribute whose text differs from the member name; for example, Dt8ColorRgb reads "Color RGB
 * (DT8)".
 */
using System.ComponentModel;

namespace Torverex.Devices.Interfaces.Dali
{
    public enum DaliBallastColor
    {
        [Description("Intensity")]
        Intensity = 0,
        [Description("Color Temperature (DT8)")]
        Dt8ColorTemperature = 1,
        [Description("Color RGB (DT8)")]
        Dt8ColorRgb = 2,
        [Description("Color RGBW (DT8)")]
        Dt8ColorRgbw = 3,
        [Description("Channel Warm")]
        ChannelTemperatureWarm = 4,
        [Description("Channel Cold")]
        ChannelTemperatureCold = 5,
        [Description("Channel Red")]
        ChannelColorRed = 6,
        [Description("Channel Green")]
        ChannelColorGreen = 7,
        [Description("Channel Blue")]
        ChannelColorBlue = 8,
    }
}
