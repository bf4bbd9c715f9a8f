namespace A
{
    /// <summary>
    /// Stand-in for the hidden-string getter of this assembly (the original reads
    /// ResourceStrings, decrypted by ResourceDecryptor, from a resource
    /// that is not in the repository). It decodes nothing: each key gives the placeholder
    /// "str_" + key, the same key always the same placeholder.
    /// </summary>
    internal static class XUD
    {
        internal static string K(int key)
        {
            return "str_" + key;
        }
    }
}
