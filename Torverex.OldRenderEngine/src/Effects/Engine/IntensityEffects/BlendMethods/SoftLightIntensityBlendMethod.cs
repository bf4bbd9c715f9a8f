using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
  /// <summary>
  /// Fabrik für SoftLightIntensityBlendMethodImpl-Objekte.
  /// </summary>
  internal sealed class SoftLightIntensityBlendMethodImplFactory : ContentObjectFactory
  {
    /// <summary>
    /// Erzeugt ein neues SoftLightIntensityBlendMethodImplFactory-Objekt.
    /// </summary>
    internal SoftLightIntensityBlendMethodImplFactory()
      : base(SoftLightIntensityBlendMethod.Type)
    {
    }

    /// <summary>
    /// Erzeugt eine neue SoftLightIntensityBlendMethodImpl-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="id">Id.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    /// <returns>
    /// Neu erzeugte und zurückgelieferte Instanz.
    /// </returns>
    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
      object designTimeObjectIdentificator)
    {
      return new SoftLightIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
    }
  }

  /// <summary>
  /// Blends a source intensity layer onto a destination layer with the soft-light formula, weighted
  /// by source alpha, writing into the destination buffer in place.
  /// </summary>
  public sealed class SoftLightIntensityBlendMethodImpl : RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
  {
    /// <summary>
    /// Der die Instanzen erzeugende ContentObjectFactory.
    /// </summary>
    public static readonly ContentObjectFactory Factory = new SoftLightIntensityBlendMethodImplFactory();

    /// <summary>
    /// Erzeugt ein neues SoftLightIntensityBlendMethodImpl-Objekt.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="id">Id.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    public SoftLightIntensityBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, SoftLightIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    #region IIntensityBlendMethodImpl members

    /// <summary>
    /// Mischt die Intensitätswerte im <paramref name="srcBuffer"/>-Puffer mit den Intensitätswerten im <paramref
    /// name="dstBuffer"/>-Puffer unter Verwendung des SoftLight-Mix-Verfahrens (subtile Durchstrahlung).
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

        for (int i = 0, count = dstBuffer.Length; i < count; ++i, ++pSrc, ++pDst)
        {
          // Quellwert in Mischpartikel entstrahlen entsprechend der SoftLight-Verteilungsfunktion
          float trafoFacSrc;
          // Dark source values (up to 0.5) darken the destination; with src 0.25 and dst 0.5 the
          // result is 0.5 - 0.5*0.5*0.5 = 0.375. A source of exactly 0.5 leaves the destination
          // unchanged.
          if (pSrc->I <= 0.5)
            trafoFacSrc = pDst->I - (1.0f - 2.0f * pSrc->I) * pDst->I * (1.0f - pDst->I);
          else
          {
            float trafoFacDst;

            // Above 0.25 the brightening curve is the square root of the destination; below it a
            // cubic stands in for it. At dst 0.25 the cubic gives ((4-12)*0.25+4)*0.25 = 0.5, the
            // same as sqrt(0.25), so both branches meet.
            if (pDst->I <= 0.25)
              trafoFacDst = ((16.0f * pDst->I - 12.0f) * pDst->I + 4.0f) * pDst->I;
            else
              trafoFacDst = (float)Math.Sqrt(pDst->I);

            // Bright sources move the destination toward the curve value; src 1 and dst 0.25 gives
            // 0.25 + 1*(0.5-0.25) = 0.5.
            trafoFacSrc = pDst->I + (2.0f * pSrc->I - 1.0f) * (trafoFacDst - pDst->I);
          }

          // Mischpartikel auf Zielwerte entstrahlen und mit Quellmischpartikel durchstrahlen
          float srcA = pSrc->A;
          float weightedDstA = (1.0f - srcA);

          // The soft-light result is mixed with the old destination by source alpha, so srcA 0
          // leaves the destination intensity as it was.
          pDst->I = trafoFacSrc * srcA + pDst->I * weightedDstA;
          pDst->A = srcA + pDst->A * weightedDstA;
        }
      }
    }

    #endregion
  }
}
