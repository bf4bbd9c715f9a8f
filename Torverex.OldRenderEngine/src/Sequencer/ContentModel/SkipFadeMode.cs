namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Mode which indicates how to fade when skipped to a new sequence.
    /// </summary>
    public enum SkipFadeMode
    {
        /// <summary>
        /// Use cue property values for fading times and the interpolation curve values.
        /// </summary>
        MatchSequence = 0,

        /// <summary>
        /// No color value and no alpha value is rendered. Fade time between sequences is zero.
        /// </summary>
        DoNothing = 1,

        /// <summary>
        /// A fade from the last rendered frame to the new value will be performed.
        /// </summary>
        FadeFromLastFrame = 2,

        /// <summary>
        /// A steady fading from the current value to the new sequence value will be performed.
        /// </summary>
        CrossFade = 3,
    }
}
