using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region RgbwColor struct

    /// <summary>
    /// Colour with single precision red, green, blue, white and alpha components; 0 is none and 1
    /// is full.
    /// </summary>
    [Serializable]
    public struct RgbwColor : IEquatable<RgbwColor>
    {
        #region RgbwColor Construction

        /// <summary>
        /// Constructor; the colour is opaque (alpha 1).
        /// </summary>
        public RgbwColor(float r, float g, float b, float w)
            : this(r, g, b, w, 1f)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="r">The red component.</param>
        /// <param name="g">The green component.</param>
        /// <param name="b">The blue component.</param>
        /// <param name="w">The white component.</param>
        /// <param name="a">The alpha component.</param>
        public RgbwColor(float r, float g, float b, float w, float a)
        {
            R = r;
            G = g;
            B = b;
            W = w;
            A = a;
        }

        #endregion

        #region RgbwColor Properties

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
        /// Gets or sets the white component.
        /// </summary>
        public float W { get; set; }

        /// <summary>
        /// Gets or sets the alpha component (0 transparent, 1 opaque).
        /// </summary>
        public float A { get; set; }

        #endregion

        #region RgbwColor Methods

        /// <summary>
        /// Returns this colour with its alpha multiplied by the given opacity.
        /// </summary>
        public RgbwColor AlphaBlend(float opacity)
        {
            return new RgbwColor(R, G, B, W, A * opacity);
        }

        /// <summary>
        /// Blends <paramref name="source"/> into <paramref name="target"/> with the given weight,
        /// component by component, for <paramref name="count"/> entries from
        /// <paramref name="startIndex"/>: target = target * (1 - amount) + source * amount.
        /// The result is written into <paramref name="target"/>.
        /// </summary>
        public static void Blend(RgbwColor[] target, RgbwColor[] source, float amount, int startIndex, int count)
        {
            float inverse = 1f - amount;
            for (int i = startIndex, end = startIndex + count; i < end; i++)
            {
                target[i].R = target[i].R * inverse + source[i].R * amount;
                target[i].G = target[i].G * inverse + source[i].G * amount;
                target[i].B = target[i].B * inverse + source[i].B * amount;
                target[i].W = target[i].W * inverse + source[i].W * amount;
                target[i].A = target[i].A * inverse + source[i].A * amount;
            }
        }

        /// <summary>
        /// Parses the text "R;G;B;W;A" (or "R;G;B;W", opaque) written with the given provider.
        /// </summary>
        public static bool TryParse(string text, IFormatProvider provider, out RgbwColor color)
        {
            color = new RgbwColor();
            float[] values;
            if (!ColorText.TryParse(text, provider, 4, 5, out values))
            {
                return false;
            }

            color = new RgbwColor(values[0], values[1], values[2], values[3], values.Length > 4 ? values[4] : 1f);
            return true;
        }

        /// <inheritdoc/>
        public bool Equals(RgbwColor other)
        {
            return R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && W.Equals(other.W) && A.Equals(other.A);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is RgbwColor && Equals((RgbwColor)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return R.GetHashCode() ^ (G.GetHashCode() * 397) ^ (B.GetHashCode() * 7919) ^ (W.GetHashCode() * 104729) ^ (A.GetHashCode() * 1299709);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "R;G;B;W;A" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return ColorText.Format(provider, R, G, B, W, A);
        }

        #endregion

        #region RgbwColor Operators

        public static bool operator ==(RgbwColor color1, RgbwColor color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(RgbwColor color1, RgbwColor color2)
        {
            return !color1.Equals(color2);
        }

        #endregion
    }

    #endregion

    #region RgbwColors class

    /// <summary>
    /// Predefined opaque <see cref="RgbwColor"/> values.
    /// </summary>
    public static class RgbwColors
    {
        /// <summary>
        /// Black (all channels 0).
        /// </summary>
        public static readonly RgbwColor Black = new RgbwColor(0f, 0f, 0f, 0f, 1f);
    }

    #endregion
}
