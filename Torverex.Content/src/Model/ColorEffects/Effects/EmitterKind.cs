/*
 * Emitter kinds Point and Side, fixed at values 0 and 1.
 */
namespace Torverex.Content.Model.ColorEffects.Effects
{
    public enum EmitterKind
    {
        Point = 0,
        Side = 1
    }
}
