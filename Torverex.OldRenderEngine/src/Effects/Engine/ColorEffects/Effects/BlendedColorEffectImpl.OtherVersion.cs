/*
 * Merges newly computed colors into an existing color buffer, weighted by an opacity, across the
 * whole length of the target buffer.
 */
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class BlendedColorEffectImpl<TPositionType> : BaseEffect<TPositionType, ProPhotoColor>
    {
        public BlendedColorEffectImpl(RuntimeContent owner, ContentObjectType type, System.Guid id,
                                      IValueBufferManager<ProPhotoColor> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// The blend covers index 0 up to target.Length and writes into target's data, so newValues
        /// must hold at least as many colors as target.
        /// </summary>
        protected override void ApplyModification(IValueBuffer<ProPhotoColor> target, IValueBuffer<ProPhotoColor> newValues, float opacity)
        {
            ProPhotoColor.Blend(target.Data, newValues.Data, opacity, 0, target.Length);
        }
    }
}
