/*
 * Creates runtime objects for the media image effect type. The constructor registers
 * MediaImageEffect.Type and the color buffer manager with the base factory and keeps the media
 * manager. Each CreateInstance call then passes both managers, with the owner, id and design-time
 * identifier, to a new MediaImageEffectImpl.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    using Torverex.Content.MediaLibrary;
    using Torverex.Content.Model;
    using Torverex.Content.Model.ColorEffects.Effects;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Scripting.Compatibility;

    public sealed class MediaImageEffectFactory : EffectFactory<ProPhotoColor>
    {
        private readonly MediaManager mediaManager;

        public MediaImageEffectFactory(IValueBufferManager<ProPhotoColor> bufferManager, MediaManager mediaManager)
            : base(MediaImageEffect.Type, bufferManager)
        {
            this.mediaManager = mediaManager;
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
        {
            return new MediaImageEffectImpl(owner, id, this.BufferManager, this.mediaManager, designTimeObjectIdentificator);
        }
    }
}
