/*
 * Supplies the RGBW blend for a 3D channel-group sequence item. It delegates to RgbwColor.Blend
 * with the background data first and the foreground data second, over the foreground's length.
 * TransformTask reads the blended result from the background buffer after calling this.
 */
using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal sealed class RgbwEffect3DSequenceItemImpl : ChannelGroupEffect3DSequenceItemImpl<RgbwColor>
  {
    public RgbwEffect3DSequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> bufferManager, TaskPool pool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
    {
    }

    public override void Blend(IValueBuffer<RgbwColor> foreground, IValueBuffer<RgbwColor> background, float opacity)
    {
      RgbwColor.Blend(background.Data, foreground.Data, opacity, 0, foreground.Length);
    }
  }
}
