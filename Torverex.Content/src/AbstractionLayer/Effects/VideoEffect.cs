/*
 * Lets a video effect have its medium replaced by a library video. Each overload rejects a null
 * video and forwards this effect's Id and the video's Id to the injected exchanger. The two
 * shorter overloads go to ExchangeMedium. The two that take a repeat flag go to ExchangeVideo,
 * which alone receives the repeat choice and, in the longest overload, a frame rate.
 */
namespace Torverex.Content.AbstractionLayer.Effects
{
    using System;

    using Torverex.Contracts.Content;
    using Torverex.Contracts.Internal.Content.Effects;

    internal class VideoEffect : Effect, IVideoEffectInternal
    {
        private readonly IMediaContentExchanger _contentExchanger;

        /// <summary>
        /// Settable only within the assembly; no ExchangeVideo overload updates it.
        /// </summary>
        public Guid MediaItemId { get; internal set; }
        
        /// <summary>
        /// The ExchangeVideo overloads neither read nor set this property; the repeat choice
        /// reaches the exchanger only through the repeatVideo argument.
        /// </summary>
        public bool Repeat { get; set; }

        public VideoEffect(IMediaContentExchanger contentExchanger)
        {
            _contentExchanger = contentExchanger;
        }

        #region IVideoEffect implementation

        public void ExchangeVideo(IMediaLibraryVideoItem videoItem)
        {
            if (videoItem == null)
            {
                throw new ArgumentNullException("videoItem");
            }

            _contentExchanger.ExchangeMedium(Id, videoItem.Id);
        }

        public void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel)
        {
            if (videoItem == null)
            {
                throw new ArgumentNullException("videoItem");
            }

            _contentExchanger.ExchangeMedium(Id, videoItem.Id, blackLevel);
        }

        public void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel, bool repeatVideo)
        {
            if (videoItem == null)
            {
                throw new ArgumentNullException("videoItem");
            }

            _contentExchanger.ExchangeVideo(Id, videoItem.Id, blackLevel, repeatVideo);
        }

        public void ExchangeVideo(IMediaLibraryVideoItem videoItem, double blackLevel, bool repeatVideo, double frameRate)
        {
            if (videoItem == null)
            {
                throw new ArgumentNullException("videoItem");
            }

            _contentExchanger.ExchangeVideo(Id, videoItem.Id, blackLevel, repeatVideo, frameRate);
        }

        #endregion
    }
}
