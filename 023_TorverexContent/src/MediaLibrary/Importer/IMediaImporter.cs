namespace Torverex.Content.MediaLibrary.Importer
{
    /// <summary>
    /// Importer lifecycle: StartImport begins work, StopImport ends it, and Dispose releases what
    /// the importer holds.
    /// </summary>
    public interface IMediaImporter : System.IDisposable
    {
        void StartImport();

        void StopImport();
    }
}
