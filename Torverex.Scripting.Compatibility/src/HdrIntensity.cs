using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region HdrIntensity struct

    /// <summary>
    /// Intensity with single precision value (0 off, 1 full, higher values allowed) and alpha.
    /// </summary>
    [Serializable]
    public struct HdrIntensity : IEquatable<HdrIntensity>
    {
        #region HdrIntensity Fields

        /// <summary>
        /// Full intensity, opaque.
        /// </summary>
        public static readonly HdrIntensity Full = new HdrIntensity(1f, 1f);

        /// <summary>
        /// No intensity, opaque.
        /// </summary>
        public static readonly HdrIntensity None = new HdrIntensity(0f, 1f);

        #endregion

        #region HdrIntensity Construction

        /// <summary>
        /// Constructor; the intensity is opaque (alpha 1).
        /// </summary>
        /// <param name="i">The intensity.</param>
        public HdrIntensity(float i)
            : this(i, 1f)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="i">The intensity.</param>
        /// <param name="a">The alpha.</param>
        public HdrIntensity(float i, float a)
        {
            I = i;
            A = a;
        }

        #endregion

        #region HdrIntensity Properties

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        public float I { get; set; }

        /// <summary>
        /// Gets or sets the alpha (0 transparent, 1 opaque).
        /// </summary>
        public float A { get; set; }

        #endregion

        #region HdrIntensity Methods

        /// <summary>
        /// Interpolates linearly between two intensities; 0 gives <paramref name="from"/>, 1 gives
        /// <paramref name="to"/>.
        /// </summary>
        public static HdrIntensity Interpolate(HdrIntensity from, HdrIntensity to, float amount)
        {
            float inverse = 1f - amount;
            return new HdrIntensity(from.I * inverse + to.I * amount, from.A * inverse + to.A * amount);
        }

        /// <summary>
        /// Parses the text "I;A" (or "I", opaque) written with the given provider.
        /// </summary>
        public static bool TryParse(string text, IFormatProvider provider, out HdrIntensity intensity)
        {
            intensity = new HdrIntensity();
            float[] values;
            if (!ColorText.TryParse(text, provider, 1, 2, out values))
            {
                return false;
            }

            intensity = new HdrIntensity(values[0], values.Length > 1 ? values[1] : 1f);
            return true;
        }

        /// <inheritdoc/>
        public bool Equals(HdrIntensity other)
        {
            return I.Equals(other.I) && A.Equals(other.A);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is HdrIntensity && Equals((HdrIntensity)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return I.GetHashCode() ^ (A.GetHashCode() * 397);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "I;A" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return ColorText.Format(provider, I, A);
        }

        #endregion

        #region HdrIntensity Operators

        public static bool operator ==(HdrIntensity intensity1, HdrIntensity intensity2)
        {
            return intensity1.Equals(intensity2);
        }

        public static bool operator !=(HdrIntensity intensity1, HdrIntensity intensity2)
        {
            return !intensity1.Equals(intensity2);
        }

        #endregion
    }

    #endregion
}
