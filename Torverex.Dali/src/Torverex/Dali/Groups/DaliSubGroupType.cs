/*
 * Six subgroup kinds numbered 0 to 5; Luminance, declared first, is the default.
 */
namespace Torverex.Dali.Groups
{
    public enum DaliSubGroupType
    {
        Luminance,
        EmulateTemperatureWarm,
        EmulateTemperatureCold,
        EmulateColorRed,
        EmulateColorGreen,
        EmulateColorBlue
    }
}
