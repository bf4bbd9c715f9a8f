namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  using System;

  using Torverex.Content.Model;
  using Torverex.Content.Model.ColorEffects.Effects;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Solid color fading effect.
  /// </summary>
  internal sealed class SolidColorFadeEffectImpl<TPositionType>: RenderEffectImpl<TPositionType, ProPhotoColor>
  {
    #region Construction and initialization of effect

    /// <summary>
    /// Initializes a new instance of the <see cref="SolidColorFadeEffectImpl&lt;TPositionType&gt;"/> class.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="type">The type.</param>
    /// <param name="id">The id.</param>
    /// <param name="manager">The manager.</param>
    /// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
    public SolidColorFadeEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> manager, object designTimeObjectIdentificator) :
      base(owner, type, id, manager, designTimeObjectIdentificator)
    {
      _gradientProperty = GetProperty(SolidColorFadeEffect.PropertyColors);
      _cyclesPerSecondProperty = GetProperty(SolidColorFadeEffect.PropertyCyclesPerSecond);
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Prepares for rendering.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="length">The length.</param>
    public override void Prepare(long time, long length)
    {
      // Unlike the solid effect, base.Prepare is not called here.
      _gradient = _gradientProperty.Value;
      _cyclesPerSec = _cyclesPerSecondProperty.Value;
    }

    /// <summary>
    /// Performs rendering.
    /// </summary>
    /// <param name="position">The position of rendering.</param>
    /// <param name="length">The length of segment to be evaluated.</param>
    /// <param name="startChannel">The start index of the target buffer to fill starting from.</param>
    /// <param name="resultBuffer">The buffer to store calculated channel values to.</param>
    protected override unsafe bool DoRender(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> resultBuffer)
    {
      if (_gradient == null)
      {
        // Without a gradient the buffer is left as it is and false is returned.
        return false;
      }

      var bufferLength = resultBuffer.Length;
      // The microseconds are converted to cycles and only the fractional part is kept: at 0.5
      // cycles per second, 3 s gives 1.5, so 0.5.
      var deltaPos = (position * 1e-6 * _cyclesPerSec);
      // For negative positions the cast truncates toward zero, so the fraction is negative.
      deltaPos = deltaPos - (int)deltaPos;

      fixed (ProPhotoColor* pBuffer = resultBuffer.Data)
      {
        for (int c = 0; c < bufferLength; c++)
        {
          var pos = deltaPos;
          pBuffer[c] = _gradient.GetColor((float)pos);
        }
      }
      return true;
    }

    #endregion

    #region Private fields

    private readonly RuntimeProperty<ProPhotoGradient> _gradientProperty;

    private readonly RuntimeProperty<Double> _cyclesPerSecondProperty;

    private ProPhotoGradient _gradient;

    private Double _cyclesPerSec;

    #endregion
  }
}
