using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	/// <summary>
	/// Turns the ratio setting into per-axis scale factors for the polygon geometry. Other settings
	/// leave both parameters at their caller values.
	/// </summary>
	internal static class RatioCalculator
	{
		public static void CalculateRatioParameter<TValueType>(this PositionDependentEffect<Vector2D, TValueType> currentEffect, double lastRatio, ref double ratioParamX, ref double ratioParamY)
		{
			var usedRatio = currentEffect.GetPropertyValue(RatioAdaptable.PropertyRatio);

			switch (usedRatio)
			{
				case RatioUsages.StretchScaleSizeByX:
					if (lastRatio > 1)
					{
						// Example: a ratio of 2 stretches X by 2, while a ratio of 0.5 shrinks Y
						// to 0.5.
						ratioParamX = lastRatio;
					}
					else
					{
						ratioParamY = lastRatio;
					}
					break;
				case RatioUsages.StretchScaleSizeByY:
					if (lastRatio > 1)
					{
						// Example: a ratio of 2 halves Y, while a ratio of 0.5 doubles X.
						ratioParamY = 1 / lastRatio;
					}
					else
					{
						ratioParamX = 1 / lastRatio;
					}
					break;
			}
		}
	}
}
