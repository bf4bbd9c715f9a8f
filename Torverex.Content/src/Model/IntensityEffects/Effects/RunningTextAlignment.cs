/*
 * Vertical placement of running text: top, center or bottom.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public enum RunningTextAlignment
    {
        Top,

        Center,

        Bottom
    }
}
