/*
 * Scaling choices for the optional aspectRatio argument when exchanging media: Stretch, Crop or
 * Fit.
 */
namespace Torverex.Contracts.Content
{
    public enum AspectRatioMode
    {
        Stretch,
        Crop,
        Fit
    }
}
