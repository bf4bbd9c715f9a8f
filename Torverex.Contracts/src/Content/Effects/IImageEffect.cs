/*
 * Image effect exposing the id of its current media item; ExchangeImage swaps in another library
 * image, optionally with a black level.
 */
using System;

namespace Torverex.Contracts.Content.Effects
{
    public interface IImageEffect : IEffect
    {
        Guid MediaItemId { get; }

        void ExchangeImage(IMediaLibraryImageItem imageItem);
        void ExchangeImage(IMediaLibraryImageItem imageItem, double blackLevel);
    }
}
