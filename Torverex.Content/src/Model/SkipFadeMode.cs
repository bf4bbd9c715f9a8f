namespace Torverex.Content.Model
{
    /// <summary>
    /// Unlike SequenceFadeMode, MatchSequence comes first, and CrossFade and FadeFromLastFrame are
    /// swapped, so numeric values differ between the two enums.
    /// </summary>
    public enum SkipFadeMode
    {
        /// <summary>
        /// First frame will be skipped and the selected current transition will be used.
        /// </summary>
        MatchSequence,

        /// <summary>
        /// The fade does not execute a fade in, fade out or cross fade.
        /// </summary>
        DoNothing,

        /// <summary>
        /// The current frame fades out properly.
        /// </summary>
        FadeFromLastFrame,

        /// <summary>
        /// Cross Fading - into the next Sequence.
        /// </summary>
        CrossFade,

        /// <summary>
        /// The current frame will be shown without fade out.
        /// </summary>
        HoldLastFrame
    }
}
