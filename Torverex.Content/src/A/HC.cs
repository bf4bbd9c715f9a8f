namespace A
{
    /// <summary>
    /// Stand-in for the assembly's hidden-string holder: the original text is not available, so
    /// each key gives a placeholder made from the key itself (the same key always gives the same
    /// placeholder).
    /// </summary>
    internal static class HC
    {
        /// <summary>Returns the placeholder for a hidden string.</summary>
        public static string K(int key)
        {
            return "str_" + key;
        }
    }
}
