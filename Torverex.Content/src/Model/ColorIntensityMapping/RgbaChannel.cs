/*
 * Names one RGBA channel, in order red, green, blue, alpha.
 */
namespace Torverex.Content.Model.ColorIntensityMapping
{
    public enum RgbaChannel
    {
        Red,

        Green,

        Blue,

        Alpha
    }
}
