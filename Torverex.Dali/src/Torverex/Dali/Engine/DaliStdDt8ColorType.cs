/*
 * Byte-backed enum naming four color kinds with values 0 to 3, plus Mask at 255.
 */
namespace Torverex.Dali.Engine
{
    internal enum DaliStdDt8ColorType : byte
    {
        ColorXy = 0,
        ColorTemperature = 1,
        ColorPrimaryN = 2,
        ColorRgbwaf = 3,
        Mask = 255,
    }
}
