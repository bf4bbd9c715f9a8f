/*
 * Carries the input for a video import: its name, source location and file, target media library
 * folder, and encoding parameters that default to 1280 by 720 at bit rate 4000.
 */
using Torverex.Contracts.Content;
using Torverex.Contracts.UserAccess;

namespace SympholightWebApi.Entities.MediaLibrary
{
    public class ImportVideoArguments : IEncodingParameters
    {
        public string Name { get; set; }

        public UserLocation Source { get; set; }

        public string SourceFilename { get; set; }

        public int Width { get; set; } = 1280;

        public int Height { get; set; } = 720;

        public int BitRate { get; set; } = 4000;

        public string MediaLibraryFolder { get; set; }
    }
}
