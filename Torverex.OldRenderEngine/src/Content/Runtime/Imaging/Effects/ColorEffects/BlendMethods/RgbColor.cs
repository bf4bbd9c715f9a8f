/*
 * Holds a float RGB color and derives chroma, the largest channel minus the smallest, and a
 * weighted luma. Setting chroma saves luma first and restores it afterwards, because SetChroma
 * moves the smallest channel to zero. ApplyHue works the same way: it copies another color's
 * channels, then reapplies this color's chroma and luma.
 */
using System;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.ColorEffects.BlendMethods
{
	internal struct RgbColor
	{
		public float Blue;

		public float Green;

		public float Red;

		public float Chroma
		{
			get
			{
				return Math.Max(Math.Max(Red, Green), Blue) - Math.Min(Math.Min(Red, Green), Blue);
			}
			set
			{
				float luma = Luma;
				SetChroma(value);
				SetLuma(luma);
			}
		}

		public float Luma
		{
			get
			{
				// The weights add up to 1, so adding one amount to every channel moves luma by
				// that amount, which SetLuma relies on.
				return 0.21f * Red + 0.72f * Green + 0.07f * Blue;
			}
			set
			{
				SetLuma(value);
			}
		}

		public RgbColor(float red, float green, float blue)
		{
			Red = red;
			Blue = blue;
			Green = green;
		}

		public void ApplyHue(RgbColor color)
		{
			float chroma = Chroma;
			float luma = Luma;
			Red = color.Red;
			Green = color.Green;
			Blue = color.Blue;
			SetChroma(chroma);
			SetLuma(luma);
		}

		/// <summary>
		/// Sets the largest channel to chroma, the smallest to 0 and the middle one in proportion;
		/// a gray input, the only case with a zero divisor, becomes black. For (0.8, 0.5, 0.2) and
		/// chroma 0.3 the result is (0.3, 0.15, 0).
		/// </summary>
		private void SetChroma(float chroma)
		{
			if (Blue >= Green)
			{
				if (Red >= Blue)
				{
					if (Red > Green)
					{
						Blue = (Blue - Green) / (Red - Green) * chroma;
						Red = chroma;
						Green = 0f;
					}
					else
					{
						Red = (Green = (Blue = 0f));
					}
				}
				else if (Green >= Red)
				{
					Green = (Green - Red) / (Blue - Red) * chroma;
					Red = 0f;
					Blue = chroma;
				}
				else
				{
					Red = (Red - Green) / (Blue - Green) * chroma;
					Green = 0f;
					Blue = chroma;
				}
			}
			else if (Red >= Green)
			{
				Green = (Green - Blue) / (Red - Blue) * chroma;
				Red = chroma;
				Blue = 0f;
			}
			else if (Blue >= Red)
			{
				Blue = (Blue - Red) / (Green - Red) * chroma;
				Red = 0f;
				Green = chroma;
			}
			else
			{
				Red = (Red - Blue) / (Green - Blue) * chroma;
				Blue = 0f;
				Green = chroma;
			}
		}

		private void SetLuma(float luma)
		{
			float delta = luma - Luma;
			Red += delta;
			Green += delta;
			Blue += delta;
			float min = Math.Min(Math.Min(Red, Green), Blue);
			float max = Math.Max(Math.Max(Red, Green), Blue);
			// A channel outside 0..1 is pulled toward luma along a straight line; for min -0.1 and
			// luma 0.33 the scale is 0.33 / 0.43, which brings that channel to 0.
			if (min < 0f)
			{
				float lowScale = luma / (luma - min);
				Red = luma + (Red - luma) * lowScale;
				Green = luma + (Green - luma) * lowScale;
				Blue = luma + (Blue - luma) * lowScale;
			}
			if (max > 1f)
			{
				float highScale = (1f - luma) / (max - luma);
				Red = luma + (Red - luma) * highScale;
				Green = luma + (Green - luma) * highScale;
				Blue = luma + (Blue - luma) * highScale;
			}
		}
	}
}
