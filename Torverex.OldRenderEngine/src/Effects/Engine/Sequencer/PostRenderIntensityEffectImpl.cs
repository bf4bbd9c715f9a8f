/*
 * Applies a fade to post-render intensity channels by scaling only each channel's alpha, in place.
 */
using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal sealed class PostRenderIntensityEffectImpl : PostRenderChannelEffectImpl<HdrIntensity>
  {
    public PostRenderIntensityEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
      : base(owner, type, id, designTimeObjectIdentificator)
    {
    }

    protected override void ApplyOpacity(HdrIntensity[] channels, float opacity)
    {
      // The intensity itself is untouched: alpha 0.8 with opacity 0.5 becomes 0.4.
      for (int i = 0, size = channels.Length; i < size; i++)
        channels[i].A *= opacity;
    }
  }
}
