namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Enum representing the type of interpolation curve to use for cross fades and FadeFromLastFrame.
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// Linear is a straight slope.
        /// </summary>
        Linear = 0,

        /// <summary>
        /// Positive Squared is a squared function ramping up.
        /// </summary>
        PositiveSquared = 1,

        /// <summary>
        /// Negative Squared is a squared function rapming down.
        /// </summary>
        NegativeSquared = 2,
    }
}
