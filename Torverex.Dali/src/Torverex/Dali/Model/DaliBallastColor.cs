using Torverex.Dali;
using System;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Enthält alle für eine DALI-Farbe erforderlichen Farbwerte.
	/// </summary>
	internal sealed class DaliBallastColor
	{
		/// <summary>
		/// Chooses which stored values are the source when colour values are derived. The numbers
		/// are fixed (0, 1, 2), so keep them stable if they are stored or compared as integers.
		/// </summary>
		public enum ColorSource
		{
			/// <summary>
			/// Quelle der Farbwerte soll der HSL-Wert sein.
			/// </summary>
			Hsl = 0,

			/// <summary>
			/// Quelle der Farbwerte soll die Monochrom-Helligkeit sein.
			/// </summary>
			Monochrome = 1,

			/// <summary>
			/// Quelle der Farbwerte sollen die einzelnen Farbkanalhelligkeiten der Leuchte sein.
			/// </summary>
			Channels = 2
		}

		/// <summary>
		/// Rot-Kanal.
		/// </summary>
		public double Red;

		/// <summary>
		/// Grün-Kanal.
		/// </summary>
		public double Green;

		/// <summary>
		/// Blau-Kanal.
		/// </summary>
		public double Blue;

		/// <summary>
		/// Wert des zusätzlichen Farbkanals.
		/// </summary>
		public double Channel;

		/// <summary>
		/// Helligkeit.
		/// </summary>
		public double Intensity;

		/// <summary>
		/// Kopierkonstruktor.
		/// </summary>
		/// <param name="other"></param>
		public DaliBallastColor(DaliBallastColor other)
		{
			// Passing a null source throws a NullReferenceException inside CopyFrom, so the
			// instance is never built half-initialised.
			this.CopyFrom(other);
		}

		/// <summary>
		/// Initialisiert eine Instanz der <see cref="T:Torverex.Dali.Model.DaliBallastColor" />-Klasse.
		/// </summary>
		public DaliBallastColor()
		{
			this.Red = 0.0;
			this.Green = 0.0;
			this.Blue = 0.0;
			this.Channel = 0.0;
			this.Intensity = 0.0;
		}

		/// <summary>
		/// Berechnet HSL-Helligkeit.
		/// </summary>
		public double Lightness
		{
			get
			{
				// Derived from the three RGB channels only. Channel and Intensity do not affect
				// this value.
				return DaliGeneric.RgbToLuminance(this.Red, this.Green, this.Blue);
			}
		}

		public void CopyFrom(DaliBallastColor other)
		{
			this.Red = other.Red;
			this.Green = other.Green;
			this.Blue = other.Blue;
			this.Channel = other.Channel;
			this.Intensity = other.Intensity;
		}

		/// <summary>
		/// Every field is read from left and right before the same field of result is written. The
		/// result may therefore be the same instance as left or right.
		/// </summary>
		public static void Add(DaliBallastColor result, DaliBallastColor left, DaliBallastColor right)
		{
			result.Red = left.Red + right.Red;
			result.Green = left.Green + right.Green;
			result.Blue = left.Blue + right.Blue;
			result.Channel = left.Channel + right.Channel;
			result.Intensity = left.Intensity + right.Intensity;
		}

		/// <summary>
		/// Values are not clamped, so results can go negative. For example, Red 0.2 minus Red 0.5
		/// gives -0.3. Use Clamp afterwards if a range is needed.
		/// </summary>
		public static void Subtract(DaliBallastColor result, DaliBallastColor left, DaliBallastColor right)
		{
			result.Red = left.Red - right.Red;
			result.Green = left.Green - right.Green;
			result.Blue = left.Blue - right.Blue;
			result.Channel = left.Channel - right.Channel;
			result.Intensity = left.Intensity - right.Intensity;
		}

		public void SetChannel(double channel)
		{
			this.Channel = channel;
		}

		public void SetRgb(double red, double green, double blue)
		{
			this.Red = red;
			this.Green = green;
			this.Blue = blue;
		}

		public void SetIntensity(double intensity)
		{
			this.Intensity = intensity;
		}

		public void SetIntensityAndChannel(double intensity, double channel)
		{
			this.Intensity = intensity;
			this.Channel = channel;
		}

		/// <summary>
		/// Intensity is set to the HSL lightness, not to the Lightness property recomputed from the
		/// new RGB. The two can differ after rounding in the conversion.
		/// </summary>
		public void SetHsl(double hue, double saturation, double lightness)
		{
			double red;
			double green;
			double blue;
			DaliGeneric.HslToRgb(hue, saturation, lightness, out red, out green, out blue);
			this.SetRgb(red, green, blue);
			this.SetIntensity(lightness);
		}

		/// <summary>
		/// Begrenzt einen Wert auf den angegebenen Bereich.
		/// </summary>
		public static double Clamp(double value, double min, double max)
		{
			// Double.CompareTo treats NaN as smaller than every number, so a NaN value returns
			// min. If min > max, any value below min returns min and anything else returns max.
			if (value.CompareTo(min) < 0)
			{
				return min;
			}
			if (value.CompareTo(max) > 0)
			{
				return max;
			}
			return value;
		}

		public void Reset()
		{
			this.Red = 0.0;
			this.Green = 0.0;
			this.Blue = 0.0;
			this.Channel = 0.0;
			this.Intensity = 0.0;
			return;
		}
	}
}
