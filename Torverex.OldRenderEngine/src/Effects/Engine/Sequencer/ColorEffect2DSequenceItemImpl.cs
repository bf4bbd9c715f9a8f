/*
 * Specialises the 2D channel-group effect for ProPhotoColor values. The base class picks the
 * channels inside the rotated rectangle and runs the transform blocks as tasks. This class adds
 * only a constructor pass-through and a Blend override that mixes a rendered foreground buffer
 * into a background buffer.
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
  /// <summary>
  /// Colour effect placed on a 2D channel group; blending is delegated to ProPhotoColor over the
  /// whole foreground length, writing into the background buffer.
  /// </summary>
  internal sealed class ColorEffect2DSequenceItemImpl : ChannelGroupEffect2DSequenceItemImpl<ProPhotoColor>
  {
    /// <summary>
    /// Every argument goes unchanged to the base, so the pool, threading flag and block size limits
    /// keep the meaning they have there.
    /// </summary>
    public ColorEffect2DSequenceItemImpl(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<ProPhotoColor> bufferManager, TaskPool pool,
      bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
    {
    }

    public override void Blend(IValueBuffer<ProPhotoColor> foreground, IValueBuffer<ProPhotoColor> background,
      float opacity)
    {
      // Background comes first as the target. The range starts at 0 and spans foreground.Length,
      // so the foreground length alone decides how many entries are mixed.
      ProPhotoColor.Blend(background.Data, foreground.Data, opacity, 0, foreground.Length);
    }
  }
}
