using System;

namespace Torverex.Contracts.Content
{
    // Keep as is → naming is based on V4 implementation
    public interface IMediaLibraryVideoItem : IMediaLibraryImageItem, IMediaLibraryItem, IEquatable<IMediaLibraryItem>
    {
        int EncodedWidth { get; }
        int EncodedHeight { get; }
        TimeSpan Duration { get; }
        /// <summary>
        /// Framerate is the only settable member; everything else on the item is read-only.
        /// </summary>
        double Framerate { get; set; }
    }
}
