namespace Torverex.Content.MediaLibrary.Importer
{
    /// <summary>
    /// Stand-in for hidden strings of this namespace: the original text is not available, so each
    /// key gives a placeholder made from the key itself.
    /// </summary>
    internal static class Resources
    {
        public static string KS_GOzTJ => "KS_GOzTJ";

        public static string KS_EuD_J => "KS_EuD_J";

        public static string KS_UbDQx => "KS_UbDQx";

        public static string KS_i9kuF => "KS_i9kuF";

        public static string KS_XG_SS => "KS_XG_SS";
    }
}
