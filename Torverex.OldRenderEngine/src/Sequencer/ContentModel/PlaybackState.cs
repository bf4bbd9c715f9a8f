namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Render states defining the possible states of a <see cref="SceneRenderer"/> instance.
    /// </summary>
    public enum PlaybackState
    {
        /// <summary>
        /// Playback of this scene renderer has been stopped.
        /// </summary>
        Stopped = 0,

        /// <summary>
        /// Playback of this scene renderer is currently in progress.
        /// </summary>
        Running,

        /// <summary>
        /// Playback of this scene renderer has been suspended.
        /// </summary>
        Paused,
    }
}
