namespace Torverex.Base.Utils
{
    /// <summary>
    /// Finds a byte sequence inside a byte array.
    /// </summary>
    public static class ByteArraySearch
    {
        /// <summary>
        /// Returns the index of the first occurrence of <paramref name="pattern"/> in
        /// <paramref name="data"/> at or after <paramref name="startIndex"/>, or -1.
        /// </summary>
        /// <param name="data">The bytes to search.</param>
        /// <param name="pattern">The bytes to find.</param>
        /// <param name="error">Set to true (and -1 returned) when there is nothing to search:
        /// no data, no or an empty pattern, or a start index outside the data.</param>
        /// <param name="startIndex">The index to start the search at.</param>
        public static int IndexOf(this byte[] data, byte[] pattern, out bool error, int startIndex = 0)
        {
            error = data == null || pattern == null || pattern.Length == 0 || startIndex < 0 || startIndex > data.Length;
            if (error)
            {
                return -1;
            }

            for (int i = startIndex; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
