using System;
using System.Collections.ObjectModel;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// A video capture device (e.g. a camera or a capture card).
    /// </summary>
    public interface IRemoteVideoSourceCaptureDevice : IRemoteVideoSourceDevice
    {
        /// <summary>
        /// Raised when the capture format has changed.
        /// </summary>
        event EventHandler CaptureFormatChanged;

        /// <summary>
        /// Gets or sets the capture format; it must be one of <see cref="SupportedCaptureFormats"/>.
        /// </summary>
        new IVideoCaptureFormat CaptureFormat { get; set; }

        /// <summary>
        /// Gets the capture formats the device supports.
        /// </summary>
        ReadOnlyCollection<IVideoCaptureFormat> SupportedCaptureFormats { get; }
    }
}
