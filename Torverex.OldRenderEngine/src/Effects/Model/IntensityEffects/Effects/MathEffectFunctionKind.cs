namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    /// <summary>
    /// Defines the possible kinds of <see cref="MathFunctionIntensityEffect"/>s supported.
    /// </summary>
    public enum MathEffectFunctionKind
    {
        /// <summary>
        /// A sine function is used as correction function.
        /// </summary>
        Sine = 0,

        /// <summary>
        /// A square function is used as correction function.
        /// </summary>
        Square,

        /// <summary>
        /// A triangle function is used as correction function.
        /// </summary>
        Triangle,

        /// <summary>
        /// A sawtooth function is used as correction function.
        /// </summary>
        Sawtooth,

        /// <summary>
        /// A ping pong function is used as correction function.
        /// </summary>
        PingPong,

        /// <summary>
        /// A halloween function is used as correction function.
        /// </summary>
        Halloween,
    }
}
