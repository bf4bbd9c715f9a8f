using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Video part of the media library: encoding and decoding go through a
    /// <see cref="VideoManager"/> rooted in the library folder.
    /// </summary>
    public partial class MediaManager
    {
        private VideoManager _videoManager;

        /// <summary>Gets the video subsystem, created on first use.</summary>
        public VideoManager VideoManager
        {
            get { return _videoManager ?? (_videoManager = new VideoManager(_libraryRootPath)); }
        }

        /// <summary>Creates an encoder that transcodes a source file into the library.</summary>
        public VideoEncoder CreateVideoEncoder(string name, string id, string sourceFilePath, string parentId, IEncodingParameters encodeParams)
        {
            return VideoManager.CreateVideoEncoder(name, id, sourceFilePath, parentId, encodeParams);
        }

        /// <summary>Queues an encoder.</summary>
        public void StartEncode(VideoEncoder videoEncoder)
        {
            VideoManager.StartEncode(videoEncoder);
        }

        /// <summary>Creates a decoder for a transcoded video; null while it is not transcoded.</summary>
        public VideoDecoder CreateVideoDecoder(IMediaLibraryVideoItemInternal video, bool smooth)
        {
            return VideoManager.CreateVideoDecoder(video, smooth);
        }
    }
}
