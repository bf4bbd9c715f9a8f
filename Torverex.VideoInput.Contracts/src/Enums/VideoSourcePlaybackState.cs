namespace Torverex.VideoInput.Contracts.Enums
{
    /// <summary>
    /// Playback states of a video source.
    /// </summary>
    public enum VideoSourcePlaybackState
    {
        /// <summary>
        /// The source is stopped.
        /// </summary>
        Stopped = 0,

        /// <summary>
        /// The source is playing.
        /// </summary>
        Playing,

        /// <summary>
        /// The source is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The source is playing a live stream.
        /// </summary>
        PlayingLive,
    }
}
