/*
 * Lists the loaded effects as arrays, either all of them or only the video or image kinds.
 */
using System;
using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Content
{
    public interface IContentManagement
    {
        IVideoEffect[] GetVideoEffects();
        IImageEffect[] GetImageEffects();
        IEffect[] GetEffects();
        
        /// <summary>
        /// This pair matches IMediaContentExchanger's bool Apply and Reset one for one.
        /// </summary>
        [Obsolete("Please use IMediaContentExchanger to change a media file of an effect!")]
        bool ApplyMediaEffectChanges();
        [Obsolete("Please use IMediaContentExchanger to change a media file of an effect!")]
        void ResetMediaEffectChanges();
    }
}
