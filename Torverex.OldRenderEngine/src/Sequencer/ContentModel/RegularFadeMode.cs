namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Mode which indicates how to fade from a regular sequence.
    /// </summary>
    public enum RegularFadeMode
    {
        /// <summary>
        /// Match fade mode settings from the cue the sequence is part of. If the sequence is not part of a cue default fading is cross fade.
        /// </summary>
        MatchSequence = 0,

        /// <summary>
        /// No color value and no alpha value is rendered. Fade time between sequences is zero.
        /// </summary>
        DoNothing = 1,

        /// <summary>
        /// A steady fading from the current value to the new sequence value will be rendered.
        /// </summary>
        CrossFade = 2,

        /// <summary>
        /// A fade from the last rendered frame to the new value will be rendered.
        /// </summary>
        FadeFromLastFrame = 3,
    }
}
