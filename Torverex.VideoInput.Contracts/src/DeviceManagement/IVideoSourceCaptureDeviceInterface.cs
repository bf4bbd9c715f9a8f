using System.Collections.ObjectModel;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// The functional interface of a video capture device.
    /// </summary>
    public interface IVideoSourceCaptureDeviceInterface : IVideoSourceInterface
    {
        /// <summary>
        /// Gets the capture formats the device supports.
        /// </summary>
        ReadOnlyCollection<IVideoCaptureFormat> SupportedCaptureFormats { get; }

        /// <summary>
        /// Gets or sets the capture format in use.
        /// </summary>
        IVideoCaptureFormat CaptureFormat { get; set; }
    }
}
