namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
  using Torverex.Content.Model;
  using Torverex.Content.Model.PositionMappedEffects;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Provides the ratio mapping of position mapped effects of any value type; the counterpart of
  /// RatioMappingExtension.GetRatioDependentSize for colour effects.
  /// </summary>
  internal static class EffectRatioMappingHelper
  {
    /// <summary>
    /// Adapts the scale factors to the target aspect ratio by the effect's ratio usage: None leaves
    /// them, Small grows one side (the smaller side spans the unit), Large shrinks one side (the
    /// larger side spans it).
    /// </summary>
    public static void GetRatioFactors<TValueType>(RenderEffectImpl<Vector2D, TValueType> effect, double ratio, ref double scaleX, ref double scaleY)
    {
      var mode = effect.GetPropertyValue(RatioAdaptable.PropertyRatio);
      var effectRatio = scaleX / scaleY;

      if (mode != RatioUsages.None)
      {
        if (mode == RatioUsages.Small)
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
        else if (mode == RatioUsages.Large)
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
