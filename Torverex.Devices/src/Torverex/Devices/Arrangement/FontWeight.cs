/*
 * Orders font weights from Thin at 0 to UltraBlack at 15. Near-synonyms such as ExtraLight and
 * UltraLight each keep a distinct number.
 */
namespace Torverex.Devices.Arrangement
{
    public enum FontWeight
    {
        Thin = 0,
        ExtraLight = 1,
        UltraLight = 2,
        Light = 3,
        Normal = 4,
        Regular = 5,
        Medium = 6,
        DemiBold = 7,
        SemiBold = 8,
        Bold = 9,
        ExtraBold = 10,
        UltraBold = 11,
        Black = 12,
        Heavy = 13,
        ExtraBlack = 14,
        UltraBlack = 15,
    }
}
