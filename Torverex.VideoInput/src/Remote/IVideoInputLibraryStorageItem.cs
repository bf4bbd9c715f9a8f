/*
 * Common contract for a video source held by the library: identity, type, playback state, frame
 * size and format, an enable switch, and playback commands. It is unsafe because FrameBuffer
 * exposes a raw byte pointer.
 */
using System;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.Remote
{
	internal unsafe interface IVideoInputLibraryStorageItem : IEquatable<IVideoInputLibraryStorageItem>, IDisposable
	{
		string Name { get; }
		string Id { get; }
		VideoSourceType Type { get; }
		VideoSourcePlaybackState PlaybackState { get; }
		VideoCaptureSize Size { get; }
		VideoFrameFormat Format { get; }
		byte* FrameBuffer { get; }
		bool Enabled { get; set; }

		event EventHandler PlaybackStateChanged;
		event EventHandler FrameBufferChanged;
		event EventHandler FrameBufferChanging;

		bool Play();
		bool Pause();
		bool Stop();
		bool Reset();
	}
}
