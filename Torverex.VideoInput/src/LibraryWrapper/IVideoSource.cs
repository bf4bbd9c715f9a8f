/*
 * Common contract for a video source: identity and type, playback state and control, frame size,
 * format and buffer, an enabled switch, and frame and buffer events; sources are disposable and
 * comparable for equality.
 */
namespace Torverex.VideoInput.LibraryWrapper;

using System;
using VideoInput.Contracts;
using VideoInput.Contracts.Enums;

unsafe interface IVideoSource : IEquatable<IVideoSource>, IDisposable
{
    string Name { get; }

    string Identifier { get; }

    VideoSourceType Type { get; }

    VideoSourcePlaybackState PlaybackState { get; }

    FrameSize Size { get; }

    VideoFrameFormat Format { get; }

    /// <summary>
    /// A raw pointer to frame data, which is why the interface is declared unsafe.
    /// </summary>
    byte* FrameBuffer { get; }

    bool Enabled { get; set; }

    event EventHandler FrameReceived;

    event EventHandler FrameBufferChanged;

    event EventHandler FrameBufferChanging;

    bool Play();

    bool Pause();

    bool Stop();

    bool GetFrame();
}
