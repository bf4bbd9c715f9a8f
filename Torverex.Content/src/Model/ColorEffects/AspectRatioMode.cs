/*
 * Aspect ratio handling choices: stretch, crop or fit.
 */
namespace Torverex.Content.Model.ColorEffects
{
    public enum AspectRatioMode
    {
        Stretch,

        Crop,

        Fit
    }
}
