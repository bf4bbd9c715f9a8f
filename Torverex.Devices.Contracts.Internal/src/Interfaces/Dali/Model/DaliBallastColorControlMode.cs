/*
 * Colour control modes of a DALI ballast, RGB or RGBW, each shown by its Description text.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    public enum DaliBallastColorControlMode
    {
        [System.ComponentModel.Description("RGB")]
        ColorRgb,

        [System.ComponentModel.Description("RGBW")]
        ColorRgbw,
    }
}
