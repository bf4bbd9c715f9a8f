using System;

namespace Torverex.Scripting.Compatibility
{
    #region ProPhotoGradient class

    /// <summary>
    /// Immutable colour gradient: colour stops at positions from 0 to 1, interpolated linearly in
    /// between.
    /// </summary>
    [Serializable]
    public sealed class ProPhotoGradient : IEquatable<ProPhotoGradient>
    {
        #region ProPhotoGradient Fields

        /// <summary>
        /// Gradient from black to white.
        /// </summary>
        public static readonly ProPhotoGradient GrayGradient = new ProPhotoGradient(new ProPhotoColor[] { ProPhotoColors.Black, ProPhotoColors.White });

        /// <summary>
        /// Gradient through red, green and blue and back to red.
        /// </summary>
        public static readonly ProPhotoGradient RgbGradient = new ProPhotoGradient(new ProPhotoColor[] { ProPhotoColors.Red, ProPhotoColors.Green, ProPhotoColors.Blue, ProPhotoColors.Red });

        private readonly ProPhotoColor[] _colors;
        private readonly float[] _positions;

        #endregion

        #region ProPhotoGradient Construction

        /// <summary>
        /// Constructor; the colours are spread evenly from 0 to 1.
        /// </summary>
        /// <param name="colors">The colour stops.</param>
        public ProPhotoGradient(ProPhotoColor[] colors)
            : this(colors, GradientMath.EvenPositions(colors.Length))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="colors">The colour stops.</param>
        /// <param name="positions">The position (0 to 1) of each colour stop.</param>
        public ProPhotoGradient(ProPhotoColor[] colors, float[] positions)
        {
            if (colors == null)
            {
                throw new ArgumentNullException("colors");
            }

            if (positions == null)
            {
                throw new ArgumentNullException("positions");
            }

            if (colors.Length != positions.Length)
            {
                throw new ArgumentException("Each colour needs one position.");
            }

            _colors = (ProPhotoColor[])colors.Clone();
            _positions = (float[])positions.Clone();
            Array.Sort(_positions, _colors);
        }

        #endregion

        #region ProPhotoGradient Methods

        /// <summary>
        /// Returns the colour at the given position (0 to 1); positions before the first or after
        /// the last stop give that stop's colour.
        /// </summary>
        public ProPhotoColor GetColor(float position)
        {
            int index;
            float amount;
            if (!GradientMath.Locate(_positions, position, out index, out amount))
            {
                return ProPhotoColors.Black;
            }

            return amount <= 0f ? _colors[index] : ProPhotoColor.Interpolate(_colors[index], _colors[index + 1], amount);
        }

        /// <summary>
        /// Copies the colour stops and their positions into new arrays.
        /// </summary>
        public void CopyTo(out ProPhotoColor[] colors, out float[] positions)
        {
            colors = (ProPhotoColor[])_colors.Clone();
            positions = (float[])_positions.Clone();
        }

        /// <inheritdoc/>
        public bool Equals(ProPhotoGradient other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (_colors.Length != other._colors.Length)
            {
                return false;
            }

            for (int i = 0; i < _colors.Length; i++)
            {
                if (!_colors[i].Equals(other._colors[i]) || !_positions[i].Equals(other._positions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as ProPhotoGradient);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = _colors.Length;
            for (int i = 0; i < _colors.Length; i++)
            {
                hash = (hash * 397) ^ _colors[i].GetHashCode() ^ _positions[i].GetHashCode();
            }

            return hash;
        }

        #endregion
    }

    #endregion

    #region GradientMath class

    /// <summary>
    /// Stop lookup shared by the gradients.
    /// </summary>
    internal static class GradientMath
    {
        /// <summary>
        /// Returns <paramref name="count"/> positions spread evenly from 0 to 1 (a single stop
        /// sits at 0).
        /// </summary>
        internal static float[] EvenPositions(int count)
        {
            float[] positions = new float[count];
            for (int i = 0; i < count; i++)
            {
                positions[i] = count > 1 ? (float)i / (count - 1) : 0f;
            }

            return positions;
        }

        /// <summary>
        /// Finds the stop at or before <paramref name="position"/> and the weight (0 to 1) of the
        /// next stop; false for a gradient without stops.
        /// </summary>
        internal static bool Locate(float[] positions, float position, out int index, out float amount)
        {
            index = 0;
            amount = 0f;
            int count = positions.Length;
            if (count == 0)
            {
                return false;
            }

            if (Single.IsNaN(position) || position <= positions[0])
            {
                return true;
            }

            if (position >= positions[count - 1])
            {
                index = count - 1;
                return true;
            }

            while (index < count - 2 && position >= positions[index + 1])
            {
                index++;
            }

            float span = positions[index + 1] - positions[index];
            amount = span > 0f ? (position - positions[index]) / span : 1f;
            return true;
        }
    }

    #endregion
}
