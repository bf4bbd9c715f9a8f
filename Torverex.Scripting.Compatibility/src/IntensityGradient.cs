using System;

namespace Torverex.Scripting.Compatibility
{
    #region IntensityGradient class

    /// <summary>
    /// Immutable intensity gradient: intensity stops at positions from 0 to 1, interpolated
    /// linearly in between.
    /// </summary>
    [Serializable]
    public sealed class IntensityGradient : IEquatable<IntensityGradient>
    {
        #region IntensityGradient Fields

        /// <summary>
        /// Gradient from no intensity to full intensity.
        /// </summary>
        public static readonly IntensityGradient BlackAndWhiteGradient = new IntensityGradient(new HdrIntensity[] { HdrIntensity.None, HdrIntensity.Full });

        private readonly HdrIntensity[] _intensities;
        private readonly float[] _positions;

        #endregion

        #region IntensityGradient Construction

        /// <summary>
        /// Constructor; the intensities are spread evenly from 0 to 1.
        /// </summary>
        /// <param name="intensities">The intensity stops.</param>
        public IntensityGradient(HdrIntensity[] intensities)
            : this(intensities, GradientMath.EvenPositions(intensities.Length))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="intensities">The intensity stops.</param>
        /// <param name="positions">The position (0 to 1) of each intensity stop.</param>
        public IntensityGradient(HdrIntensity[] intensities, float[] positions)
        {
            if (intensities == null)
            {
                throw new ArgumentNullException("intensities");
            }

            if (positions == null)
            {
                throw new ArgumentNullException("positions");
            }

            if (intensities.Length != positions.Length)
            {
                throw new ArgumentException("Each intensity needs one position.");
            }

            _intensities = (HdrIntensity[])intensities.Clone();
            _positions = (float[])positions.Clone();
            Array.Sort(_positions, _intensities);
        }

        #endregion

        #region IntensityGradient Methods

        /// <summary>
        /// Returns the intensity at the given position (0 to 1); positions before the first or
        /// after the last stop give that stop's intensity.
        /// </summary>
        public HdrIntensity GetIntensity(float position)
        {
            int index;
            float amount;
            if (!GradientMath.Locate(_positions, position, out index, out amount))
            {
                return HdrIntensity.None;
            }

            return amount <= 0f ? _intensities[index] : HdrIntensity.Interpolate(_intensities[index], _intensities[index + 1], amount);
        }

        /// <summary>
        /// Copies the intensity stops and their positions into new arrays.
        /// </summary>
        public void CopyTo(out HdrIntensity[] intensities, out float[] positions)
        {
            intensities = (HdrIntensity[])_intensities.Clone();
            positions = (float[])_positions.Clone();
        }

        /// <inheritdoc/>
        public bool Equals(IntensityGradient other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (_intensities.Length != other._intensities.Length)
            {
                return false;
            }

            for (int i = 0; i < _intensities.Length; i++)
            {
                if (!_intensities[i].Equals(other._intensities[i]) || !_positions[i].Equals(other._positions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as IntensityGradient);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = _intensities.Length;
            for (int i = 0; i < _intensities.Length; i++)
            {
                hash = (hash * 397) ^ _intensities[i].GetHashCode() ^ _positions[i].GetHashCode();
            }

            return hash;
        }

        #endregion
    }

    #endregion
}
