/*
 * Plain carrier for a download request, with source, destination location and file name; nothing
 * is validated here.
 */
using Torverex.Contracts.UserAccess;

namespace SympholightWebApi.Entities
{
    public class FileDownloadArguments
    {
        public string Source { get; set; }
        public UserLocation Destination { get; set; }
        public string  FileName { get; set; }
    }
}
