namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Mode which indicates the default mode of "Fade To Black Between" sequences within a cue. If a sequence is not part of a cue the mode is not evaluated.
    /// </summary>
    public enum SequenceFadeMode
    {
        /// <summary>
        /// No rendering and no alpha value is performed. Fade time becomes zero.
        /// </summary>
        DoNothing = 0,

        /// <summary>
        /// A steady fading from the current rendered value to the new sequence value will be performed.
        /// </summary>
        CrossFade = 1,

        /// <summary>
        /// A fade from the last rendered frame to the new value will be performed.
        /// </summary>
        FadeFromLastFrame = 2,
    }
}
