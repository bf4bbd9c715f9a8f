/*
 * Adapts a VideoEncoder obtained from MediaManager to the IMediaImporter interface. The
 * constructor subscribes to the encoder's progress and completion events and re-raises them as
 * ProgressChanged and ImportCompleted, and Dispose removes those handlers before disposing the
 * encoder. Starting goes through MediaManager.StartEncode, while stopping calls the encoder
 * directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Torverex.Contracts.Content;

namespace Torverex.Content.MediaLibrary.Importer
{
    internal sealed class VideoImporter : IMediaImporter
    {
        private readonly MediaManager _mediaManager;
        private readonly VideoEncoder _videoEncoder;

        /// <summary>
        /// Generates a fresh media id with Guid.NewGuid, so each importer built this way targets a
        /// new media item.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public VideoImporter(MediaManager mediaManager, string name, Guid mediaOrganizationServiceId, string mediaFilePath, IEncodingParameters encodeParams) : this(mediaManager, name, Guid.NewGuid(), mediaOrganizationServiceId, mediaFilePath, encodeParams)
        {
        }

        /// <summary>
        /// The ids reach CreateVideoEncoder as strings in the default Guid format; a null
        /// mediaManager throws before any encoder is created.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public VideoImporter(MediaManager mediaManager, string name, Guid mediaId, Guid mediaOrganizationServiceId, string mediaFilePath, IEncodingParameters encodeParams)
        {
            if (mediaManager == null)
            {
                throw new ArgumentNullException(nameof(mediaManager));
            }

            _mediaManager = mediaManager;
            _videoEncoder = mediaManager.CreateVideoEncoder(name, mediaId.ToString(), mediaFilePath, mediaOrganizationServiceId.ToString(), encodeParams);
            _videoEncoder.ProgressChanged += VideoEncoderOnProgressChanged;
            _videoEncoder.VideoAsyncCompleted += VideoEncoderOnVideoAsyncCompleted;
        }

        #region IMediaImporter implementation

        public event ProgressChangedEventHandler ProgressChanged;

        public event AsyncCompletedEventHandler ImportCompleted;

        /// <summary>
        /// Handlers are removed before the encoder is disposed, so later encoder events no longer
        /// reach this importer's subscribers.
        /// </summary>
        public void Dispose()
        {
            _videoEncoder.ProgressChanged -= VideoEncoderOnProgressChanged;
            _videoEncoder.VideoAsyncCompleted -= VideoEncoderOnVideoAsyncCompleted;
            _videoEncoder.Dispose();
        }

        public void StartImport()
        {
            _mediaManager.StartEncode(_videoEncoder);
        }

        public void StopImport()
        {
            _videoEncoder.StopEncode();
        }

        #endregion

        /// <summary>
        /// Passes the encoder's sender and arguments on unchanged, so subscribers see the encoder
        /// rather than the importer as sender; nothing happens when no one is subscribed.
        /// </summary>
        private void VideoEncoderOnVideoAsyncCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ImportCompleted?.Invoke(sender, e);
        }

        private void VideoEncoderOnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(sender, e);
        }
    }
}
