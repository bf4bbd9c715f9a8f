/*
 * Holds one mutable set of red, green, blue, colour-temperature and luminance values as doubles,
 * with in-place setters, copying, per-channel sum and difference, HSL conversion and a clamping
 * helper. The arithmetic works field by field with no clamping or scaling, so results can leave
 * any expected range. CorrectValueByMinMax is a separate static step that callers apply
 * themselves.
 */
namespace Torverex.Dali.Engine
{
    internal class DaliRgbTcLChannels
    {
        #region Declarations

        public double Red;
        public double Green;
        public double Blue;
        public double Temperature;
        public double Luminance;

        #endregion

        #region Constructor

        /// <summary>
        /// Copies all five channels from source; a null source throws NullReferenceException inside
        /// CopyFrom.
        /// </summary>
        public DaliRgbTcLChannels(DaliRgbTcLChannels source)
        {
            CopyFrom(source);
        }

        public DaliRgbTcLChannels()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
            Temperature = 0;
            Luminance = 0;
        }

        #endregion

        #region Properties.

        /// <summary>
        /// Recomputed from the current RGB fields on every read and separate from the stored
        /// Luminance field, which setters such as SetRgb leave unchanged.
        /// </summary>
        public double LuminanceFromRgb => DaliGeneric.RgbToLuminance(Red, Green, Blue);

        #endregion

        #region Methods.

        public void CopyFrom(DaliRgbTcLChannels source)
        {
            Red = source.Red;
            Green = source.Green;
            Blue = source.Blue;
            Temperature = source.Temperature;
            Luminance = source.Luminance;
        }

        /// <summary>
        /// dest may be one of the sources: each field reads both inputs before writing that same
        /// field, so Summate(a, a, b) leaves a holding a + b.
        /// </summary>
        public static void Summate(DaliRgbTcLChannels dest, DaliRgbTcLChannels source1, DaliRgbTcLChannels source2)
        {
            dest.Red = source1.Red + source2.Red;
            dest.Green = source1.Green + source2.Green;
            dest.Blue = source1.Blue + source2.Blue;
            dest.Temperature = source1.Temperature + source2.Temperature;
            dest.Luminance = source1.Luminance + source2.Luminance;
        }

        public static void Subtract(DaliRgbTcLChannels dest, DaliRgbTcLChannels source1, DaliRgbTcLChannels source2)
        {
            dest.Red = source1.Red - source2.Red;
            dest.Green = source1.Green - source2.Green;
            dest.Blue = source1.Blue - source2.Blue;
            dest.Temperature = source1.Temperature - source2.Temperature;
            dest.Luminance = source1.Luminance - source2.Luminance;
        }

        public void SetTemperature(double temperature)
        {
            Temperature = temperature;
        }

        public void SetRgb(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public void SetLuminance(double luminance)
        {
            Luminance = luminance;
        }

        public void SetLuminanceAndTemperature(double luminance, double temperature)
        {
            Luminance = luminance;
            Temperature = temperature;
        }

        /// <summary>
        /// Temperature is left as it was, and Luminance takes the HSL luminance argument rather
        /// than a value derived from the converted RGB.
        /// </summary>
        public void SetRgbByHsl(double hue, double saturation, double luminance)
        {
            double red, green, blue;
            DaliGeneric.HslToRgb(hue, saturation, luminance, out red, out green, out blue);
            SetRgb(red, green, blue);
            SetLuminance(luminance);
        }

        /// <summary>
        /// Double.CompareTo orders NaN below every number, so a NaN value returns minValue. With
        /// min above max, (5, 8, 3) returns 8 because 5 is below 8, and (9, 8, 3) returns 3.
        /// </summary>
        public static double CorrectValueByMinMax(double value, double minValue, double maxValue)
        {
            if (value.CompareTo(minValue) < 0) return minValue;
            if (value.CompareTo(maxValue) <= 0) return value;
            return maxValue;
        }

        public enum ChannelLimit
        {
            NoLimit,
            MinusOneToPlusOne,
            ZeroToOne
        }

        #endregion

        public void Reset()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
            Temperature = 0;
            Luminance = 0;
        }
    }
}
