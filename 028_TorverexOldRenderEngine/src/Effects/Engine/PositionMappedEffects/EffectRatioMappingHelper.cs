namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
  using Torverex.Content.Model;
  using Torverex.Content.Model.ColorEffects;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Provides the ratio mapping of position mapped effects of any value type; the counterpart of
  /// RatioMappingExtension.GetRatioDependentSize for colour effects.
  /// </summary>
  internal static class EffectRatioMappingHelper
  {
    /// <summary>
    /// Adapts the scale factors to the target aspect ratio by the effect's aspect ratio mode:
    /// Stretch leaves them, Crop grows one side, Fit shrinks one side.
    /// </summary>
    public static void GetRatioFactors<TValueType>(RenderEffectImpl<Vector2D, TValueType> effect, double ratio, ref double scaleX, ref double scaleY)
    {
      var mode = effect.GetPropertyValue(AspectRatioAdaptable.PropertyRatio);
      var effectRatio = scaleX / scaleY;

      if (mode != AspectRatioMode.Stretch)
      {
        if (mode == AspectRatioMode.Crop)
        {
          if (effectRatio < ratio)
          {
            scaleX = scaleX * ratio / effectRatio;
          }
          else
          {
            scaleY = scaleY * effectRatio / ratio;
          }
        }
        else if (mode == AspectRatioMode.Fit)
        {
          if (effectRatio < ratio)
          {
            scaleY = scaleY * effectRatio / ratio;
          }
          else
          {
            scaleX = scaleX * ratio / effectRatio;
          }
        }
      }
    }
  }
}
