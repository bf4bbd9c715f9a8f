/*
 * Builds the blended RGBW effect, a subclass of NHD specialised for RgbwColor values. The factory
 * forwards its manufactured type and RGBW buffer manager to each instance. The instance supplies
 * only the Q override, which hands both buffers' data arrays and the factor to RgbwColor.Blend.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
    public sealed class BlendedRgbwEffectFactory<TPositionType> : EffectFactory<RgbwColor>
    {
        public BlendedRgbwEffectFactory(
            ContentObjectType manufacturedType,
            IValueBufferManager<RgbwColor> manager)
            : base(manufacturedType, manager)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new A.BlendedRgbwEffectImpl<TPositionType>(owner, base.ManufacturedType, id, base.BufferManager, designTimeObjectIdentificator);
        }
    }
}

namespace A
{
    internal sealed class BlendedRgbwEffectImpl<TPositionType> : NHD<TPositionType, RgbwColor>
    {
        public BlendedRgbwEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            IValueBufferManager<RgbwColor> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// The range passed to RgbwColor.Blend always starts at index 0 and spans target's Length,
        /// not the length of its data array.
        /// </summary>
        protected override void Q(IValueBuffer<RgbwColor> target, IValueBuffer<RgbwColor> other, float factor)
        {
            RgbwColor.Blend(target.Data, other.Data, factor, 0, target.Length);
        }
    }
}
