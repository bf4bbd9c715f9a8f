/*
 * Converts the RGBW output of a nested effect into one HDR intensity per channel. Render asks the
 * prepared nested effect for a colour buffer and folds each colour into a grey level while keeping
 * its alpha. It returns a freshly allocated intensity buffer that the caller owns.
 */
using System;

using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.RgbwIntensityMapping;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping
{
  internal sealed class DecolorizeRgbwEffectImpl<TPositiontype>: NestedPositionDependentEffectImpl<TPositiontype>, IRenderEffect<TPositiontype, HdrIntensity>
  {
    /// <summary>
    /// Supplies the intensity buffers that Render returns.
    /// </summary>
    private readonly IValueBufferManager<HdrIntensity> _bufferManager;

    public DecolorizeRgbwEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, DecolorizeRgbwEffect.PropertyNameEffect, designTimeObjectIdentificator)
    {
      _bufferManager = bufferManager;
    }

    public IValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
    {
      // Stays null when no nested effect is prepared, so callers get null rather than an empty
      // buffer.
      IValueBuffer<HdrIntensity> result = null;
      var renderEffect = (IRenderEffect<TPositiontype, RgbwColor>)PreparedEffect;
      if (renderEffect != null)
      {
        // Allocated before the nested render, so it has to be released again if that render yields
        // nothing.
        result = _bufferManager.AllocateBuffer(channelCount);
        IValueBuffer<RgbwColor> renderBuffer = renderEffect.Render(position, length, startChannel, channelCount);
        if (renderBuffer == null)
        {
          result.Release();
          result = null;
        }
        else
        {
          unsafe
          {
            fixed (HdrIntensity* targetPtr = result.Data)
            {
              fixed (RgbwColor* sourcePtr = renderBuffer.Data)
              {
                for (int i = 0; i < channelCount; i++)
                {
                  RgbwColor rgbwColor = sourcePtr[i];
                  // Weighted luma of the RGB part: for example R=1, G=0, B=0 gives 0.3.
                  float intensity = 0.3f * rgbwColor.R + 0.59f * rgbwColor.G + 0.11f * rgbwColor.B;
                  // Averages the luma with white, so pure red with W=0 becomes 0.15, and full RGB
                  // with W=1 becomes 1.
                  intensity = 0.5f * intensity + 0.5f * rgbwColor.W;
                  // Clamps to 0..1 in case components lie outside that range.
                  if (intensity < 0) intensity = 0;
                  if (intensity > 1) intensity = 1;
                  var temp = new HdrIntensity(intensity) { A = rgbwColor.A };
                  targetPtr[i] = temp;
                }
              }
            }
          }
          // Released once its values are copied, since the nested render hands over a reference.
          renderBuffer.Release();
        }
      }
      return result;
    }

    Torverex.Content.Model.ContentObjectType IEffect.Type { get { return base.Type;} }
  }
}
