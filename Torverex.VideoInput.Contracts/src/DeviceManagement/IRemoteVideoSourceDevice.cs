using System;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// A video source as seen by its users: playback control and access to the current frame.
    /// </summary>
    public unsafe interface IRemoteVideoSourceDevice : IDisposable
    {
        /// <summary>
        /// Raised after the frame buffer has been updated.
        /// </summary>
        event EventHandler FrameBufferChanged;

        /// <summary>
        /// Raised before the frame buffer is updated.
        /// </summary>
        event EventHandler FrameBufferChanging;

        /// <summary>
        /// Gets the identifier of the source.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets the display name of the source.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the current capture format.
        /// </summary>
        IVideoCaptureFormat CaptureFormat { get; }

        /// <summary>
        /// Gets the playback state.
        /// </summary>
        VideoSourcePlaybackState PlaybackState { get; }

        /// <summary>
        /// Gets or sets whether the source is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets the buffer holding the current frame.
        /// </summary>
        byte* FrameBuffer { get; }

        /// <summary>
        /// Starts playback.
        /// </summary>
        /// <returns><c>true</c> if playback was started; otherwise <c>false</c>.</returns>
        bool Play();

        /// <summary>
        /// Pauses playback.
        /// </summary>
        /// <returns><c>true</c> if playback was paused; otherwise <c>false</c>.</returns>
        bool Pause();

        /// <summary>
        /// Stops playback.
        /// </summary>
        /// <returns><c>true</c> if playback was stopped; otherwise <c>false</c>.</returns>
        bool Stop();
    }
}
