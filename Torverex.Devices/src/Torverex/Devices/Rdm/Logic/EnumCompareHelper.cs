namespace Torverex.Devices.Rdm.Logic
{
    using System;

    /// <summary>
    /// Static helper class used to compare enum properties based on underlying value.
    /// </summary>
    public static class EnumCompareHelper
    {
        /// <summary>
        /// On a tie, returns a. Example: Min(3, 5) gives 3.
        /// </summary>
        public static T Min<T>(T a, T b) where T : IComparable
        {
            return a.CompareTo(b) > 0 ? b : a;
        }

        /// <summary>
        /// On a tie, returns a. Example: Max(3, 5) gives 5. A null a throws.
        /// </summary>
        public static T Max<T>(T a, T b) where T : IComparable
        {
            return a.CompareTo(b) < 0 ? b : a;
        }
    }
}
