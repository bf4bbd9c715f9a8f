/*
 * Creates video effect runtime objects, giving each one the factory's buffer manager and the
 * shared media manager.
 */
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;
using Torverex.Scripting.Compatibility;
using System;
using MediaVideoEffectModel = Torverex.Content.Model.ColorEffects.Effects.MediaVideoEffect;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects {
    /// <summary>
    /// Factory for <see cref="MediaVideoEffect" />
    /// </summary>
    public sealed class MediaVideoEffectFactory : EffectFactory<ProPhotoColor> {

        private readonly MediaManager _mediaManager;

        public MediaVideoEffectFactory(IValueBufferManager<ProPhotoColor> manager, MediaManager mediaManager)
            : base(MediaVideoEffectModel.Type, manager) {
            _mediaManager = mediaManager;
        }

        #region Overrides

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) {
            // Each call returns a new MediaVideoEffectImpl; the media manager is passed on as
            // given, with no null check in this factory.
            return new MediaVideoEffectImpl(owner, id, BufferManager, _mediaManager, designTimeObjectIdentificator);
        }

        #endregion

    }
}
