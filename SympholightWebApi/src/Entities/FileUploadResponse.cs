/*
 * Upload result carrying the file name, file size and a SHA-256 string.
 */
namespace SympholightWebApi.Entities
{
    public class FileUploadResponse
    {
        /// <summary>
        /// The parameterless constructor lets serializers create the object and then fill its
        /// settable properties.
        /// </summary>
        public FileUploadResponse() { }

        public FileUploadResponse(string filename, long fileSize, string sha256)
        {
            Filename = filename;
            FileSize = fileSize;
            Sha256 = sha256;
        }

        public string Filename { get; set; }
        public long FileSize { get; set; }
        public string Sha256 { get; set; }

    }
}
