namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  using Torverex.Content.Model;
  using Torverex.Content.Model.ColorEffects;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Provides extensions for ratio mapping of effects.
  /// </summary>
  internal static class RatioMappingExtension
  {
    #region Construction and initialization of effect.

    public static void GetRatioDependentSize(this RenderEffectImpl<Vector2D, ProPhotoColor> effect, double ratio, ref double effectWidth, ref double effectHeight)
    {
      var mode = effect.GetPropertyValue(AspectRatioAdaptable.PropertyRatio);
      var effectRatio = effectWidth / effectHeight;

      // Stretch and any mode not handled below leave both sizes unchanged.
      if (mode != AspectRatioMode.Stretch)
      {
        if (mode == AspectRatioMode.Crop)
        {
          // Only one side grows: effect 1.0 with target ratio 2.0 in Crop mode doubles the
          // width; a zero height gives an infinite or NaN ratio.
          if (effectRatio < ratio)
          {
            // Adjust width to keep height the same.
            effectWidth = effectWidth * ratio / effectRatio;
          }
          else
          {
            // Adjust height to keep width the same.
            effectHeight = effectHeight * effectRatio / ratio;
          }
        }
        else if (mode == AspectRatioMode.Fit)
        {
          if (effectRatio < ratio)
          {
            // Adjust height to keep width the same.
            effectHeight = effectHeight * effectRatio / ratio;
          }
          else
          {
            // Adjust width to keep height the same.
            effectWidth = effectWidth * ratio / effectRatio;
          }
        }
      }
    }

    #endregion
  }
}
