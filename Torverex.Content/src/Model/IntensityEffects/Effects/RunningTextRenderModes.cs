/*
 * Running text render modes, with Chained at 0 and Single at 1.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public enum RunningTextRenderModes
    {
        Chained = 0,

        Single = 1
    }
}
