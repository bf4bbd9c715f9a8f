/*
 * Video effect exposing its media item id and repeat flag. Each ExchangeVideo overload takes the
 * previous overload's parameters and adds one more: first black level, then repeat, then frame
 * rate.
 */
using System;

namespace Torverex.Contracts.Content.Effects
{
    public interface IVideoEffect : IEffect
    {
        Guid MediaItemId { get; }

        bool Repeat { get; }

        void ExchangeVideo(IMediaLibraryVideoItem videoItem);
        void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel);
        void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel, bool repeatVideo);
        void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel, bool repeatVideo, double frameRate);
    }
}
