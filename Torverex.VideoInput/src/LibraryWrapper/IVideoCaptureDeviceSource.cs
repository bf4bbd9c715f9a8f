/*
 * Describes a video source backed by a capture device, which exposes its supported formats and a
 * settable current format, and one backed by a network stream, which reports its stream type.
 */
namespace Torverex.VideoInput.LibraryWrapper;

using System;
using System.Collections.ObjectModel;
using VideoInput.Contracts;

interface IVideoCaptureDeviceSource : IVideoSource
{
    ReadOnlyCollection<VideoCaptureFormat> SupportedCaptureFormats { get; }

    VideoCaptureFormat CaptureFormat { get; set; }

    event EventHandler CaptureFormatChanged;
}

interface IVideoNetworkStreamSource : IVideoSource
{
    NetworkStreamType StreamType { get; }
}
