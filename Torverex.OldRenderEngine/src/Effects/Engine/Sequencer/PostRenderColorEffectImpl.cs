/*
 * Applies a fade to post-render colour channels by replacing each ProPhoto colour in the array
 * with its AlphaBlend result for the given opacity.
 */
using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal sealed class PostRenderColorEffectImpl : PostRenderChannelEffectImpl<ProPhotoColor>
  {
    public PostRenderColorEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
      : base(owner, type, id, designTimeObjectIdentificator)
    {
    }

    protected override void ApplyOpacity(ProPhotoColor[] channels, float opacity)
    {
      for (int i = 0, size = channels.Length; i < size; i++)
        channels[i] = channels[i].AlphaBlend(opacity);
    }
  }
}
