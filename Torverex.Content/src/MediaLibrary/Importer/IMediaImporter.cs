namespace Torverex.Content.MediaLibrary.Importer
{
    /// <summary>
    /// Importer lifecycle: StartImport begins work, StopImport ends it, and Dispose releases what
    /// the importer holds.
    /// </summary>
    public interface IMediaImporter : System.IDisposable
    {
        /// <summary>Raised as the import advances.</summary>
        event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        /// <summary>Raised when the import has finished, failed or was cancelled.</summary>
        event System.ComponentModel.AsyncCompletedEventHandler ImportCompleted;

        void StartImport();

        void StopImport();
    }
}
