/*
 * Blends RGBW channel buffers for the PEE base. The Blend override hands RgbwColor.Blend the whole
 * result buffer from index 0 for result.Length elements, together with the effect values and the
 * ratio. The constructor passes all its arguments to the base unchanged.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Engine.Channels
{
    internal sealed class RgbwBlendingEffect<TPosition> : PEE<TPosition, RgbwColor>
    {
        public RgbwBlendingEffect(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            ValueBufferManager<RgbwColor> bufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
        {
        }

        protected override void Blend(
            ValueBuffer<RgbwColor> result,
            ValueBuffer<RgbwColor> effectValue,
            float ratio)
        {
            RgbwColor.Blend(result.Data, effectValue.Data, ratio, 0, result.Length);
        }
    }

#pragma warning restore SA1402 // File may only contain a single type
}
