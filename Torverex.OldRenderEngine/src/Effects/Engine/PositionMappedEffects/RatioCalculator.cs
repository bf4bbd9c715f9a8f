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
				case RatioUsages.Small:
					if (lastRatio > 1)
					{
						// The smaller side spans the polygon. Example: a ratio of 2 shrinks X to
						// 0.5, while a ratio of 0.5 shrinks Y to 0.5.
						ratioParamX = 1 / lastRatio;
					}
					else
					{
						ratioParamY = lastRatio;
					}
					break;
				case RatioUsages.Large:
					if (lastRatio > 1)
					{
						// The larger side spans the polygon. Example: a ratio of 2 doubles Y,
						// while a ratio of 0.5 doubles X.
						ratioParamY = lastRatio;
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
