/*
 * Adds capture-format control for sources that are capture devices. Reads and change events go
 * straight to the wrapped capture source. A new format is first matched against the source's
 * supported formats, so only the library's own matching entry is applied.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Extensions;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.DeviceManagement
{
    internal class RemoteVideoSourceCaptureDevice : RemoteVideoSourceDevice, IRemoteVideoSourceCaptureDevice
    {
        private readonly IVideoCaptureDeviceSource _captureSource;

        public RemoteVideoSourceCaptureDevice(IVideoCaptureDeviceSource captureSource)
            : base(captureSource)
        {
            if (captureSource == null)
            {
                throw new ArgumentNullException(nameof(captureSource));
            }

            _captureSource = captureSource;
        }

        /// <summary>
        /// This hides the base class's CaptureFormat: through this type the source's current format
        /// object is returned as is, whereas the base getter builds a new VideoCaptureFormat from
        /// the source's size.
        /// </summary>
        public IVideoCaptureFormat CaptureFormat
        {
            get
            { 
                return _captureSource.CaptureFormat;
            }

            set
            {
                // Find returns the default VideoCaptureFormat when no supported entry equals
                // value, and IsValid separates that case from a real match.
                VideoCaptureFormat supportedFormat = _captureSource.SupportedCaptureFormats.Find(value);

                if (supportedFormat.IsValid)
                {
                    _captureSource.CaptureFormat = supportedFormat;
                }
                else
                {
                    throw new ArgumentException("Capture format not found.");
                }
            }
        }

        public event EventHandler CaptureFormatChanged
        {
            add
            {
                IVideoCaptureDeviceSource captureSource = _captureSource;

                if (captureSource != null)
                {
                    captureSource.CaptureFormatChanged += value;
                }
            }

            remove
            {
                IVideoCaptureDeviceSource captureSource = _captureSource;

                if (captureSource != null)
                {
                    captureSource.CaptureFormatChanged -= value;
                }
            }
        }

        /// <summary>
        /// Each read allocates a fresh read-only copy, so later changes to the source's list do not
        /// show in a copy already taken.
        /// </summary>
        public ReadOnlyCollection<IVideoCaptureFormat> SupportedCaptureFormats => new ReadOnlyCollection<IVideoCaptureFormat>(_captureSource.SupportedCaptureFormats.OfType<IVideoCaptureFormat>().ToList());
    }
}
