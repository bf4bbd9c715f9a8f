/*
 * Waveform kinds for math intensity effects, from Sine to Halloween.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public enum MathEffectFunctionKind
    {
        Sine,
        Square,
        Triangle,
        Sawtooth,
        PingPong,
        Halloween
    }
}
