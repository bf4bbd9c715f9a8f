namespace Torverex.Scripting.Compatibility
{
    /// <summary>
    /// Playback states of a sequence.
    /// </summary>
    public enum PlaybackState
    {
        /// <summary>
        /// The sequence has not been started yet.
        /// </summary>
        Idle = 0,

        /// <summary>
        /// The sequence is playing.
        /// </summary>
        Playing,

        /// <summary>
        /// The sequence is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The sequence has been stopped.
        /// </summary>
        Stopped,
    }
}
