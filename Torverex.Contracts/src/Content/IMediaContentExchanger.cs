using System;

namespace Torverex.Contracts.Content
{
    public interface IMediaContentExchanger
    {
        /// <summary>
        /// Exchanges are only saved temporarily; Apply carries them out and Reset discards them.
        /// </summary>
        void ExchangeMedium(Guid effectId, Guid newMediumId, double? blackLevel = null, AspectRatioMode? aspectRatio = null);
        /// <summary>
        /// Every optional setting is null when omitted.
        /// </summary>
        void ExchangeVideo(Guid effectId, Guid newMediumId, double? blackLevel = null, bool? repeatVideo = null, double? frameRate = null, AspectRatioMode? aspectRatio = null);

        /// <summary>Asynchronously invokes the media file exchange and resets the temporarily saved exchanges.</summary>
        bool Apply();

        /// <summary>Resets the temporarily saved exchanges.</summary>
        void Reset();
    }
}
