/*
 * Color form of BlendedEffect: its one override merges a top color buffer onto a bottom one at a
 * given opacity by handing both data arrays to ProPhotoColor.Blend.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class BlendedColorEffectImpl<TPositionType> : BlendedEffect<TPositionType, ProPhotoColor>
    {
        public BlendedColorEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
        }

        #region Overrides of BlendedEffect<ProPhotoColor>

        protected override void Merge(IValueBuffer<ProPhotoColor> bottom, IValueBuffer<ProPhotoColor> top, float opacity)
        {
            // The blended range starts at index 0 and spans bottom.Length entries, so the top
            // buffer must hold at least as many colors as the bottom one.
            ProPhotoColor.Blend(
                bottom.Data,
                top.Data,
                opacity,
                0, bottom.Length);
        }

        #endregion Overrides of BlendedEffect<ProPhotoColor>
    }
}
