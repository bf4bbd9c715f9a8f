/*
 * Specialises the 2D channel-group effect for HdrIntensity values. The base class selects the
 * channels inside the rotated rectangle and drives the transform blocks. This class adds an unsafe
 * Blend that mixes each foreground entry's intensity and alpha into the matching background entry.
 */
using System;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal sealed class IntensityEffect2DSequenceItemImpl : ChannelGroupEffect2DSequenceItemImpl<HdrIntensity>
  {
    public IntensityEffect2DSequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<HdrIntensity> bufferManager, TaskPool pool,
      bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
    {
    }

    /// <summary>
    /// Mixes foreground into background in place, per channel: with opacity 0.25, I 1.0 over 0.2
    /// gives 0.25 + 0.15 = 0.4. The background must be at least as long as the foreground.
    /// </summary>
    public override unsafe void Blend(IValueBuffer<HdrIntensity> foreground, IValueBuffer<HdrIntensity> background, float opacity)
    {
      // The two weights always sum to 1, so opacity 1 copies the foreground and opacity 0 leaves
      // the background as it was.
      float invOpacity = 1 - opacity;

      int length = foreground.Length;
      // Pinning both arrays lets the loop index raw pointers without bounds checks, which is why
      // only the foreground length limits the loop.
      fixed (HdrIntensity* f = foreground.Data)
      {
        fixed (HdrIntensity* b = background.Data)
        {
          for (int i = 0; i < length; i++)
          {
            b[i].I = f[i].I*opacity + b[i].I*invOpacity;
            b[i].A = f[i].A*opacity + b[i].A*invOpacity;
          }
        }
      }
    }
  }
}
