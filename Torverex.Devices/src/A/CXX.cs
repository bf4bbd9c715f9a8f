namespace A
{
    /// <summary>
    /// Stand-in for a hidden-string getter whose resource is not in the repository. It decodes
    /// nothing: each key gives the placeholder "str_" + key, the same key always the same
    /// placeholder.
    /// </summary>
    internal static class CXX
    {
        internal static string E(int key)
        {
            return "str_" + key;
        }
    }
}
