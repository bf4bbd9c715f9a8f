/*
 * Style bits that combine; for example, Italic | Underline = 0x0A. Normal is the empty set, 0.
 */
namespace Torverex.Devices.Arrangement
{
    using System;

    [Flags]
    public enum FontStyle
    {
        Normal = 0x00000000,
        Oblique = 0x00000001,
        Italic = 0x00000002,
        Strikeout = 0x00000004,
        Underline = 0x00000008,
    }
}
