using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
  /// <summary>
  /// Blends a source intensity layer onto a destination layer with the screen formula, weighted by
  /// the source alpha; the result is written back into the destination buffer in place.
  /// </summary>
  public sealed partial class ScreenIntensityBlendMethodImpl : RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
  {
    #region IIntensityBlendMethodImpl members

    /// <summary>
    /// Mischt die Intensitätswerte im <paramref name="srcBuffer"/>-Puffer mit den Intensitätswerten im <paramref
    /// name="dstBuffer"/>-Puffer unter Verwendung des Screen-Mix-Verfahrens (inverse Bildschirm-Kombination).
    /// </summary>
    /// <param name="srcBuffer">Quellpuffer.</param>
    /// <param name="dstBuffer">Zielpuffer.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="srcBuffer"/> ist <c>null</c>.
    /// <paramref name="dstBuffer"/> ist <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="srcBuffer"/> und <paramref name="dstBuffer"/> besitzen verschieden große Puffer.
    /// </exception>
    /// <remarks>
    /// Jede Instanz darf nur mit identischer Puffergröße aufgerufen werden. Dies muss gewährleistet sein.
    /// </remarks>
    public unsafe void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
    {
      // Ausnahmeprüfung
      if (srcBuffer == null)
        throw new ArgumentNullException("srcBuffer");

      if (dstBuffer == null)
        throw new ArgumentNullException("dstBuffer");

      if (srcBuffer.Length != dstBuffer.Length)
        throw new ArgumentException("Source and destination buffer differ in length.");

      // Mischen
      fixed (HdrIntensity* pSrcBuffer = srcBuffer.Data, pDstBuffer = dstBuffer.Data)
      {
        HdrIntensity* pSrc = pSrcBuffer, pDst = pDstBuffer;

        // The loop count comes from the destination, which equals the source length after the
        // check above, so both pointers stay inside their pinned arrays.
        for (int i = 0, count = dstBuffer.Length; i < count; ++i, ++pSrc, ++pDst)
        {
          // HINWEIS: Screen: 1 - (1 - Asrc) * (1 - Adst) = Asrc + (1 - Asrc) * Adst
          float srcA = pSrc->A;
          // Weight of the existing destination after source-over compositing; with srcA 0.25 the
          // destination keeps 0.75 of its value.
          float weightedDstA = (1.0f - srcA);

          // Screen term mixed with the old destination by source alpha. Example: src I 0.5, dst I
          // 0.5, srcA 1 gives 1 - 0.5*0.5 = 0.75.
          pDst->I = (1.0f - (1.0f - pSrc->I) * (1.0f - pDst->I)) * srcA + pDst->I * weightedDstA;
          // Alpha uses source-over: srcA 0.5 over dst A 0.5 gives 0.5 + 0.5*0.5 = 0.75. The
          // intensity line above must read the old pDst->A-independent values first, so the order
          // of the two writes does not matter here.
          pDst->A = weightedDstA * pDst->A + srcA;
        }
      }
    }

    #endregion
  }
}
