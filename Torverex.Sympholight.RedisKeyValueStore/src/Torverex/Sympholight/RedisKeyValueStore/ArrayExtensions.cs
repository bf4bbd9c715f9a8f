using System.Linq;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <summary>
    ///     Extension methods for arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        #region Public Methods

        /// <summary>
        ///     Gets a part of the array.
        /// </summary>
        /// <typeparam name="T">The type of the array elements.</typeparam>
        /// <param name="source">The source array.</param>
        /// <param name="startIndex">The index of the first element to take.</param>
        /// <param name="count">The number of elements to take.</param>
        /// <returns>A new array holding the taken elements.</returns>
        public static T[] SubArray<T>(this T[] source, int startIndex, int count)
        {
            // Out-of-range input returns fewer elements instead of throwing. For {1,2,3},
            // SubArray(1, 5) gives {2,3} and SubArray(4, 1) gives an empty array. A negative
            // startIndex acts as 0, and a null source throws ArgumentNullException from Skip.
            return source.Skip(startIndex).Take(count).ToArray();
        }

        #endregion
    }
}
