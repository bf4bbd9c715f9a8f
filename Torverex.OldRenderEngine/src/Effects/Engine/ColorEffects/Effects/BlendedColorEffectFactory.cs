/*
 * Produces blended-color effect objects for the content type given at construction, passing each
 * new instance that type and the ProPhotoColor buffer manager the factory was built with.
 */
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    public sealed class BlendedColorEffectFactory<TPositionType> : EffectFactory<ProPhotoColor>
    {
        public BlendedColorEffectFactory(ContentObjectType manufacturedType, IValueBufferManager<ProPhotoColor> manager)
            : base(manufacturedType, manager)
        {
        }

        /// <summary>
        /// Every call builds a new instance, and the generic position type carries through
        /// unchanged.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
        {
            return new BlendedColorEffectImpl<TPositionType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
