using System;

namespace Torverex.Contracts.Content
{
    // Keep as is → naming is based on V4 implementation
    public interface IMediaLibraryImageItem : IMediaLibraryItem, IEquatable<IMediaLibraryItem>
    {
        /// <summary>
        /// Three separate paths: original file, transcoded copy and thumbnail; use the one needed.
        /// </summary>
        int Width { get; }
        int Height { get; }
        string OriginalFilePath { get; }
        string ThumbnailPath { get; }
        string TranscodedFilePath { get; }
        string Hash { get; }
    }
}
