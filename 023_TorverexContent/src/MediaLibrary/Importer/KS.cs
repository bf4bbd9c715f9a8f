namespace Torverex.Content.MediaLibrary.Importer
{
    /// <summary>
    /// Log texts of the package import, read from the assembly's resources.
    /// </summary>
    internal static class KS
    {
        public static string ImportOfMediaPackageStarted => Properties.Resources.ImportOfMediaPackageStarted;

        public static string MediaPackageImportCancelled => Properties.Resources.MediaPackageImportCancelled;

        public static string Importing0 => Properties.Resources.Importing0;

        public static string ErrorImporting0 => Properties.Resources.ErrorImporting0;

        public static string ImportOfMediaPackageCompleted => Properties.Resources.ImportOfMediaPackageCompleted;
    }
}
