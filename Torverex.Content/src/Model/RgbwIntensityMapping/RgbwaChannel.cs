/*
 * Names one RGBWA channel, red through alpha, valued 0 to 4.
 */
namespace Torverex.Content.Model.RgbwIntensityMapping
{
    public enum RgbwaChannel
    {
        Red,

        Green,

        Blue,

        White,

        Alpha
    }
}
