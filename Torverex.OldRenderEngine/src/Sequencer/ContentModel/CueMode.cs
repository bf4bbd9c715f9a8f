namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Defines the possible modes for playback control of a <see cref="Cue"/>.
    /// </summary>
    public enum CueMode
    {
        /// <summary>
        /// Play starts at the next cue position immediately upon return from a nested step.
        /// </summary>
        Continue,

        /// <summary>
        /// Play stops at the current position and waits for triggering or skipping.
        /// </summary>
        Wait,

        /// <summary>
        /// Play immediately resumes at the current step.
        /// </summary>
        Repeat
    }
}
