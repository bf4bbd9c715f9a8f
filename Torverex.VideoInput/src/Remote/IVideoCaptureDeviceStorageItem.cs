/*
 * Storage item for a capture device, adding its current and supported capture formats and a change
 * event.
 */
using System;
using System.Collections.ObjectModel;

namespace Torverex.VideoInput.Remote
{
	internal interface IVideoCaptureDeviceStorageItem : IVideoInputLibraryStorageItem
	{
		RemoteVideoCaptureFormat CaptureFormat { get; }
		ReadOnlyCollection<RemoteVideoCaptureFormat> SupportedCaptureFormats { get; }

		event EventHandler CaptureFormatChanged;
	}
}
