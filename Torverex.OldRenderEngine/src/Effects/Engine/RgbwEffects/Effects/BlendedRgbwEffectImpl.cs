/*
 * Blends RGBW layers for a blended effect, handing the colour merge of each bottom and top buffer
 * pair to RgbwColor.Blend.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

using Torverex.Content.Model.RgbwEffects.Effects;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
  internal sealed class BlendedRgbwEffectImpl<TPositionType> : BlendedEffect<TPositionType, RgbwColor>
  {
    public BlendedRgbwEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    protected override void Merge(IValueBuffer<RgbwColor> bottom, IValueBuffer<RgbwColor> top, float opacity)
    {
      // Bottom's data goes first and top's second, and the range covers indices 0 up to bottom's
      // length.
      RgbwColor.Blend(bottom.Data, top.Data, opacity, 0, bottom.Length);
    }
  }
}
