namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    /// <summary>
    /// Defines an enumeration of the emitter kind.
    /// </summary>
    public enum EmitterKind : int
    {
        /// <summary>
        /// A point emitter.
        /// </summary>
        Point,

        /// <summary>
        /// A Side emitter.
        /// </summary>
        Side
    }
}
