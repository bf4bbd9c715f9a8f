using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region ProPhotoColor struct

    /// <summary>
    /// Colour in the ProPhoto RGB colour space with single precision red, green, blue and alpha
    /// components; 0 is none and 1 is full, higher values are allowed (high dynamic range).
    /// </summary>
    [Serializable]
    public struct ProPhotoColor : IEquatable<ProPhotoColor>
    {
        #region ProPhotoColor Construction

        /// <summary>
        /// Constructor; the colour is opaque (alpha 1).
        /// </summary>
        /// <param name="r">The red component.</param>
        /// <param name="g">The green component.</param>
        /// <param name="b">The blue component.</param>
        public ProPhotoColor(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="r">The red component.</param>
        /// <param name="g">The green component.</param>
        /// <param name="b">The blue component.</param>
        /// <param name="a">The alpha component.</param>
        public ProPhotoColor(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Constructor from 8 bit components (0 to 255 map to 0 to 1); the colour is opaque.
        /// </summary>
        public ProPhotoColor(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        /// <summary>
        /// Constructor from 8 bit components (0 to 255 map to 0 to 1).
        /// </summary>
        public ProPhotoColor(byte r, byte g, byte b, byte a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        /// <summary>
        /// Constructor from an HTML colour string ("#RRGGBB" or "#AARRGGBB", the '#' optional).
        /// </summary>
        /// <param name="htmlString">The HTML colour string.</param>
        /// <exception cref="FormatException">The text is no HTML colour.</exception>
        public ProPhotoColor(string htmlString)
            : this()
        {
            if (!TryParseHtml(htmlString, out this))
            {
                throw new FormatException("Invalid HTML color: " + htmlString);
            }
        }

        #endregion

        #region ProPhotoColor Properties

        /// <summary>
        /// Gets or sets the red component.
        /// </summary>
        public float R { get; set; }

        /// <summary>
        /// Gets or sets the green component.
        /// </summary>
        public float G { get; set; }

        /// <summary>
        /// Gets or sets the blue component.
        /// </summary>
        public float B { get; set; }

        /// <summary>
        /// Gets or sets the alpha component (0 transparent, 1 opaque).
        /// </summary>
        public float A { get; set; }

        #endregion

        #region ProPhotoColor Methods

        /// <summary>
        /// Returns this colour with its alpha multiplied by the given opacity.
        /// </summary>
        public ProPhotoColor AlphaBlend(float opacity)
        {
            return new ProPhotoColor(R, G, B, A * opacity);
        }

        /// <summary>
        /// Interpolates linearly, component by component, between two colours; 0 gives
        /// <paramref name="from"/>, 1 gives <paramref name="to"/>.
        /// </summary>
        public static ProPhotoColor Interpolate(ProPhotoColor from, ProPhotoColor to, float amount)
        {
            float inverse = 1f - amount;
            return new ProPhotoColor(from.R * inverse + to.R * amount,
                                     from.G * inverse + to.G * amount,
                                     from.B * inverse + to.B * amount,
                                     from.A * inverse + to.A * amount);
        }

        /// <summary>
        /// Blends <paramref name="source"/> into <paramref name="target"/> with the given weight,
        /// component by component, for <paramref name="count"/> entries from
        /// <paramref name="startIndex"/>: target = target * (1 - amount) + source * amount.
        /// The result is written into <paramref name="target"/>.
        /// </summary>
        public static void Blend(ProPhotoColor[] target, ProPhotoColor[] source, float amount, int startIndex, int count)
        {
            float inverse = 1f - amount;
            for (int i = startIndex, end = startIndex + count; i < end; i++)
            {
                target[i].R = target[i].R * inverse + source[i].R * amount;
                target[i].G = target[i].G * inverse + source[i].G * amount;
                target[i].B = target[i].B * inverse + source[i].B * amount;
                target[i].A = target[i].A * inverse + source[i].A * amount;
            }
        }

        /// <summary>
        /// Returns the HTML colour string "#AARRGGBB" (components clipped to 0..1).
        /// </summary>
        public string ToHtmlString()
        {
            return "#" + ToByte(A).ToString("X2") + ToByte(R).ToString("X2") + ToByte(G).ToString("X2") + ToByte(B).ToString("X2");
        }

        /// <summary>
        /// Parses the text "R;G;B;A" (or "R;G;B", opaque) or an HTML colour string,
        /// written with the current culture as ToString() writes it.
        /// </summary>
        /// <exception cref="FormatException">The text is no colour.</exception>
        public static ProPhotoColor Parse(string text)
        {
            ProPhotoColor color;
            if (!TryParse(text, CultureInfo.CurrentCulture, out color))
            {
                throw new FormatException("Invalid color: " + text);
            }

            return color;
        }

        /// <summary>
        /// Parses the text "R;G;B;A" (or "R;G;B", opaque), written with the given provider, or an
        /// HTML colour string.
        /// </summary>
        public static bool TryParse(string text, IFormatProvider provider, out ProPhotoColor color)
        {
            color = new ProPhotoColor();
            if (String.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            if (text.Trim().StartsWith("#", StringComparison.Ordinal))
            {
                return TryParseHtml(text, out color);
            }

            float[] values;
            if (!ColorText.TryParse(text, provider, 3, 4, out values))
            {
                return false;
            }

            color = new ProPhotoColor(values[0], values[1], values[2], values.Length > 3 ? values[3] : 1f);
            return true;
        }

        /// <inheritdoc/>
        public bool Equals(ProPhotoColor other)
        {
            return R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is ProPhotoColor && Equals((ProPhotoColor)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return R.GetHashCode() ^ (G.GetHashCode() * 397) ^ (B.GetHashCode() * 7919) ^ (A.GetHashCode() * 104729);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "R;G;B;A" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return ColorText.Format(provider, R, G, B, A);
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Min(1f, Math.Max(0f, value)) * 255f);
        }

        private static bool TryParseHtml(string text, out ProPhotoColor color)
        {
            color = new ProPhotoColor();
            if (text == null)
            {
                return false;
            }

            string hex = text.Trim().TrimStart('#');
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) ||
                !UInt32.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            byte a = hex.Length == 8 ? (byte)(value >> 24) : (byte)255;
            color = new ProPhotoColor((byte)(value >> 16), (byte)(value >> 8), (byte)value, a);
            return true;
        }

        #endregion

        #region ProPhotoColor Operators

        public static bool operator ==(ProPhotoColor color1, ProPhotoColor color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(ProPhotoColor color1, ProPhotoColor color2)
        {
            return !color1.Equals(color2);
        }

        #endregion
    }

    #endregion

    #region ProPhotoColors class

    /// <summary>
    /// Predefined opaque <see cref="ProPhotoColor"/> values.
    /// </summary>
    public static class ProPhotoColors
    {
        /// <summary>
        /// Black (0, 0, 0).
        /// </summary>
        public static readonly ProPhotoColor Black = new ProPhotoColor(0f, 0f, 0f, 1f);

        /// <summary>
        /// White (1, 1, 1).
        /// </summary>
        public static readonly ProPhotoColor White = new ProPhotoColor(1f, 1f, 1f, 1f);

        /// <summary>
        /// Red (1, 0, 0).
        /// </summary>
        public static readonly ProPhotoColor Red = new ProPhotoColor(1f, 0f, 0f, 1f);

        /// <summary>
        /// Green (0, 1, 0).
        /// </summary>
        public static readonly ProPhotoColor Green = new ProPhotoColor(0f, 1f, 0f, 1f);

        /// <summary>
        /// Blue (0, 0, 1).
        /// </summary>
        public static readonly ProPhotoColor Blue = new ProPhotoColor(0f, 0f, 1f, 1f);
    }

    #endregion

    #region ColorText class

    /// <summary>
    /// Text format shared by the colour value types: components separated by ';'.
    /// </summary>
    internal static class ColorText
    {
        private const NumberStyles Style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                           NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

        /// <summary>
        /// Joins the components with ';' (round-trip precision).
        /// </summary>
        internal static string Format(IFormatProvider provider, params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parts[i] = values[i].ToString("R", provider ?? CultureInfo.InvariantCulture);
            }

            return String.Join(";", parts);
        }

        /// <summary>
        /// Splits the text at ';' and parses between <paramref name="minCount"/> and
        /// <paramref name="maxCount"/> components.
        /// </summary>
        internal static bool TryParse(string text, IFormatProvider provider, int minCount, int maxCount, out float[] values)
        {
            values = null;
            if (text == null)
            {
                return false;
            }

            string[] parts = text.Split(';');
            if (parts.Length < minCount || parts.Length > maxCount)
            {
                return false;
            }

            float[] result = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Single.TryParse(parts[i], Style, provider ?? CultureInfo.InvariantCulture, out result[i]))
                {
                    return false;
                }
            }

            values = result;
            return true;
        }
    }

    #endregion
}
