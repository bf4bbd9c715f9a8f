/*
 * Interpolation curve choices: linear, positive squared or negative squared.
 */
namespace Torverex.Content.Model
{
    public enum InterpolationType
    {
        Linear,

        PositiveSquared,

        NegativeSquared
    }
}
