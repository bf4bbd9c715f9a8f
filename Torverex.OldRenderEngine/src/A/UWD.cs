namespace A
{
    /// <summary>
    /// Stand-in for the assembly's hidden string holder <c>UWD</c>. The original strings are not
    /// available; each key yields a fixed placeholder made from the key, never the original text.
    /// </summary>
    internal static class UWD
    {
        /// <summary>
        /// Gets the placeholder for the given key.
        /// </summary>
        /// <param name="key">The key of the string.</param>
        /// <returns>"str_" followed by the key.</returns>
        public static string K(int key)
        {
            return "str_" + key;
        }
    }
}
