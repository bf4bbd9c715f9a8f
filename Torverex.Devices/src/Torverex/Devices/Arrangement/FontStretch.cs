/*
 * Numbers font widths from 1 for UltraCondensed to 9 for UltraExpanded, with Medium at 5. No
 * member has the value 0, the default.
 */
namespace Torverex.Devices.Arrangement
{
    public enum FontStretch
    {
        UltraCondensed = 1,
        ExtraCondensed = 2,
        Condensed = 3,
        SemiCondensed = 4,
        Medium = 5,
        SemiExpanded = 6,
        Expanded = 7,
        ExtraExpanded = 8,
        UltraExpanded = 9,
    }
}
