namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  using System;

  using Torverex.Content.Model;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Fills all the selected channels with the color corresponding to the given grayscale (or "register") value.
  /// </summary>
  internal sealed class SolidColorEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, ProPhotoColor>
  {
    #region Implemented software contract

    /// <summary>
    /// Initializes a new instance of the <see cref="SolidColorEffectImpl&lt;TPositionType&gt;"/> class.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="type">The type.</param>
    /// <param name="id">The id.</param>
    /// <param name="manager">The manager.</param>
    /// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
    public SolidColorEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> manager, object designTimeObjectIdentificator) :
      base(owner, type, id, manager, designTimeObjectIdentificator)
    {
      // The cast fails at construction if the property is not a ProPhotoColor property.
      _colorProperty = (RuntimeProperty<ProPhotoColor>)FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
    }

    /// <summary>
    /// Prepares the specified time.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="length">The length.</param>
    public override void Prepare(long time, long length)
    {
      base.Prepare(time, length);

      // The colour is read once per Prepare, so every channel in a render gets the same value.
      _color = _colorProperty.Value;
    }

    /// <summary>
    /// Does render.
    /// </summary>
    /// <param name="position">The time.</param>
    /// <param name="length">The length.</param>
    /// <param name="start">The start channel.</param>
    /// <param name="resultBuffer">The channel values.</param>
    protected override bool DoRender(long position, long length, int start, IValueBuffer<ProPhotoColor> resultBuffer)
    {
      ProPhotoColor[] targetData = resultBuffer.Data;

      // The whole data array is filled, not only resultBuffer.Length; the start channel is not
      // used.
      for (Int32 i = 0; i < targetData.Length; i++)
      {
        targetData[i] = _color;
      }

      return true;
    }

    #endregion

    #region Private fields

    private readonly RuntimeProperty<ProPhotoColor> _colorProperty;

    private ProPhotoColor _color;

    #endregion
  }
}
