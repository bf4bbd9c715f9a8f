namespace Torverex.Devices
{
    /// <summary>
    /// Stand-in for the hidden-string table whose resource is not in the repository. It decodes
    /// nothing: each key gives the placeholder "str_" + key, the same key always the same
    /// placeholder.
    /// </summary>
    internal static partial class StringTable
    {
        internal static string Get(int key)
        {
            return "str_" + key;
        }
    }
}
