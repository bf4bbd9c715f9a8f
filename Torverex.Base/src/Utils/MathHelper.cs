using System;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Limits a value to the range from <paramref name="min"/> to <paramref name="max"/>.
        /// </summary>
        /// <returns><paramref name="min"/> if the value is below it, <paramref name="max"/> if it
        /// is above it, otherwise the value.</returns>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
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
    }
}
