namespace Torverex.Content.Model
{
    /// <summary>
    /// Specifies the frame fading strategy of a sequence.
    /// </summary>
    public enum RegularFadeMode
    {
        /// <summary>
        /// The frame fading follows the corresponding sequence fading. Use this mode, if the frame fading is
        /// supposed to behave in the same way like the sequence fading. This value is the recommended
        /// default.
        /// </summary>
        MatchSequence,

        /// <summary>
        /// No fading will be performed. Use this mode, if you don't want to allow frame fading at all.
        /// </summary>
        DoNothing,

        /// <summary>
        /// A cross fading will be performed.
        /// Use this mode, if you don't want to use the same fading strategy for the frames as for the
        /// sequence fading.
        /// Cross Fading - Blends the current from with the next frame.
        /// </summary>
        CrossFade,

        /// <summary>
        /// The current frame fades out properly.
        /// Use this mode, if you don't want to use the same fading strategy for the frames as for the
        /// sequence fading.
        /// </summary>
        FadeFromLastFrame,

        /// <summary>
        /// The current frame is hold.
        /// The current frame will be held
        /// </summary>
        HoldLastFrame
    }
}
