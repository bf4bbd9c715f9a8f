/*
 * Lets an image effect have its medium replaced by a library image. Both overloads reject a null
 * image, then pass this effect's Id and the image's Id to the injected exchanger; the second
 * overload also passes a black level without checking it.
 */
namespace Torverex.Content.AbstractionLayer.Effects
{
    using System;

    using Torverex.Contracts.Content;
    using Torverex.Contracts.Internal.Content.Effects;

    internal class ImageEffect : Effect, IImageEffectInternal
    {
        private readonly IMediaContentExchanger _contentExchanger;

        public ImageEffect(IMediaContentExchanger contentExchanger)
        {
            _contentExchanger = contentExchanger;
        }

        #region IImageEffect implementation

        /// <summary>
        /// Settable only within the assembly; neither ExchangeImage overload changes it.
        /// </summary>
        public Guid MediaItemId { get; internal set; }

        public void ExchangeImage(IMediaLibraryImageItem imageItem)
        {
            if (imageItem == null)
            {
                throw new ArgumentNullException("imageItem");
            }

            _contentExchanger.ExchangeMedium(Id, imageItem.Id);
        }

        public void ExchangeImage(IMediaLibraryImageItem imageItem, double blackLevel)
        {
            if (imageItem == null)
            {
                throw new ArgumentNullException("imageItem");
            }

            _contentExchanger.ExchangeMedium(Id, imageItem.Id, blackLevel);
        }

        #endregion
    }
}
