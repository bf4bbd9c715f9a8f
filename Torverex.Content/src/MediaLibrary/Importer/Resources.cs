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

        public static string MediaPackageImportCancelled => Properties.Resources.MediaPackageImportCancelled;

        public static string Importing0 => Properties.Resources.Importing0;

        public static string ErrorImporting0 => Properties.Resources.ErrorImporting0;

        public static string ImportOfMediaPackageCompleted => Properties.Resources.ImportOfMediaPackageCompleted;

        public static string ImportOfMediaPackageStarted => Properties.Resources.ImportOfMediaPackageStarted;
    }
}
